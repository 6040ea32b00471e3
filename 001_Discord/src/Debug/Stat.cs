using System;
using System.Text;

namespace Discord.Debug
{
    /// <summary>
    /// This class basically exists so that people can set debugger watches to break point in the frame a certain stat
    /// changes.
    /// </summary>
    public class Stat : IDisposable
    {
        public StringBuilder _display;
        private int _value;
        public StringBuilder _valueDisplay;
        public Stat(string name)
        {
            _display = new StringBuilder(name);
            _display.Append(" :");
            _value = 0;
            // Starts as "0" to match _value, because setting 0 first returns early without
            // rebuilding this.
            _valueDisplay = new StringBuilder(_value.ToString());
            DebugStats.NewStat(this);
        }
        /// <summary>
        ///   <para>Value of this debug stat.</para>
        /// </summary>
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Equal values return early, so the text display is rebuilt only when the number
                // actually changes.
                if (_value == value) return;

                _value = value;
                _valueDisplay.Clear();
                Utility.AppendWithoutGarbage(_valueDisplay, value);
            }
        }
        public void Dispose()
        {
            // Undoes the registration made in the constructor.
            DebugStats.Remove(this);
        }
    }
}
