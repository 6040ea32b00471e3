namespace Discord
{
    /// <summary>
    /// One plotted value of a Graph point; a class so the graph can update it in place.
    /// </summary>
    public class plotdata
    {
        public float Value;

        public plotdata(float value)
        {
            Value = value;
        }
    }
}
