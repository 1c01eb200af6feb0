namespace TinyMessenger
{
    /// <summary>
    /// Static instance of the <see cref="ITinyMessengerHub"/>.
    /// </summary>
    public static class Messenger
    {
        private static ITinyMessengerHub instance = new TinyMessengerHub();

        /// <summary>
        /// Singleton instance of <see cref="ITinyMessengerHub"/>
        /// </summary>
        public static ITinyMessengerHub Instance
        {
            get { return instance; }
            // Replacing the hub does not affect objects that captured the old instance, such as
            // handlers built earlier.
            set { instance = value; }
        }
    }
}
