namespace EvveLio
{
    /// <summary>
    /// The library's own build number, from its assembly version.
    /// </summary>
    public static class Version
    {
        public static int Build
        {
            get { return typeof(Version).Assembly.GetName().Version.Build; }
        }
    }
}
