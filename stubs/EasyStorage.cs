// Stand-in for the EasyStorage library (an outside save-game helper that is not served).
// On a PC the "device" is a folder: one folder per game name under the user's data folder,
// or under the folder the PROJECTX_SAVE_DIR environment variable names. Files are really
// written and read there, one sub-folder per container.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace EasyStorage
{
    public enum SaveDeviceEventResponse
    {
        Nothing,
        Prompt,
        Force,
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public interface IAsyncSaveDevice
    {
        bool IsBusy { get; }
    }

    /// <summary>
    /// Saves and loads files in the game's folder. Save and Load hand the caller a stream; a
    /// Load that fails (missing or unreadable file, or a caller that throws on bad data) is
    /// swallowed, so the caller keeps its defaults.
    /// </summary>
    public class PCSaveDevice : IAsyncSaveDevice
    {
        public PCSaveDevice(string gameName)
        {
            RootDirectory = Path.Combine(DeviceRoot, gameName);
        }

        /// <summary>
        /// The folder that stands for the storage device: PROJECTX_SAVE_DIR, else the user's
        /// data folder.
        /// </summary>
        internal static string DeviceRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PROJECTX_SAVE_DIR");
                return string.IsNullOrEmpty(root)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create)
                    : root;
            }
        }

        public string RootDirectory { get; private set; }

        public bool IsBusy
        {
            get { return false; }
        }

        string PathOf(string containerName, string fileName)
        {
            return Path.Combine(RootDirectory, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(PathOf(containerName, fileName));
        }

        public void Save(string containerName, string fileName, Action<Stream> saveAction)
        {
            string path = PathOf(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                saveAction(stream);
        }

        public void Load(string containerName, string fileName, Action<Stream> loadAction)
        {
            try
            {
                using (var stream = File.OpenRead(PathOf(containerName, fileName)))
                    loadAction(stream);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The save device of one player, as a game component. On a PC there is nothing to choose,
    /// so PromptForDevice selects the device folder and raises DeviceSelected on the next
    /// update. If that folder then disappears, DeviceDisconnected is raised and the storage
    /// device is reported changed.
    /// </summary>
    public class PlayerSaveDevice : GameComponent, IAsyncSaveDevice
    {
        string _root;
        bool _prompting;

        public PlayerSaveDevice(PlayerIndex player)
            : base(null)
        {
            Player = player;
        }

        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event EventHandler<EventArgs> DeviceSelected;

        public PlayerIndex Player { get; private set; }
        public bool IsBusy
        {
            get { return false; }
        }
        public bool IsReady
        {
            get { return _root != null && Directory.Exists(_root); }
        }
        public bool DeviceIsConnected { get; set; }
        public bool DeviceWasConnected { get; private set; }

        public void PromptForDevice()
        {
            _prompting = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (_prompting)
            {
                _prompting = false;
                _root = PCSaveDevice.DeviceRoot;
                Directory.CreateDirectory(_root);
                DeviceIsConnected = true;
                DeviceWasConnected = true;
                DeviceSelected?.Invoke(this, EventArgs.Empty);
            }
            else if (DeviceIsConnected && !IsReady)
            {
                var args = new SaveDeviceEventArgs { Response = SaveDeviceEventResponse.Nothing };
                DeviceDisconnected?.Invoke(this, args);
                StorageDevice.RaiseDeviceChanged();
                DeviceIsConnected = false;
            }
        }
    }
}
