namespace GarriDex.Tools.Proj
{
    /// <summary>
    /// One project's Egret settings; egretproject.json holds them as JSON.
    /// </summary>
    internal class ProjectSetting
    {
        public string RootFolder { get; set; }

        public bool IsEgretProject { get; set; }

        public bool TemplateCopied { get; set; }
    }
}
