namespace GarriDex
{
    /// <summary>
    /// An installed Egret engine, as "egret versions" lists it.
    /// </summary>
    public class EgretVersionInfo
    {
        public string Version { get; set; }

        public string Root { get; set; }
    }
}
