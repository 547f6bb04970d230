/*
 * Reads Egret project data from the folder that ProjectHelper reports as the project root.
 */
using System.IO;
using System.Text;
using EnvDTE;
using Newtonsoft.Json.Linq;
using GarriDex.Helpers;

namespace GarriDex
{
    public static class ProjectExtension
    {
        public const string Egret_Properties_JSON ="egretProperties.json";
        public static string GetEgretVersion(this Project project)
        {
            var dir = ProjectHelper.GetRootFolder(project);
            var egretProperties = Path.Combine(dir,Egret_Properties_JSON);
            // A project without egretProperties.json in its root gives null instead of a version.
            if (!File.Exists(egretProperties))
                return null;
            var json = File.ReadAllText(egretProperties,Encoding.UTF8);
            var obj = JObject.Parse(json);
            // Only the top-level egret_version member is read; the file is decoded as UTF-8 and
            // must parse as a JSON object.
            return obj["egret_version"].Value<string>();
        }


        public static string GetStartupPath(this Project project)
        {
            return "";
        }
    }
}
