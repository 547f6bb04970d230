/*
 * Dialog for choosing an engine version and a project template. The version combo box is bound to
 * EgretHost.EgretVersions. Each selection change reads that version's package.json and replaces
 * the template list with its egret.templates entries, or with the three built-in templates when
 * either key is missing. The OK and Cancel handlers set DialogResult. Callers then read
 * SelectedVersion and TemplateName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudioTools;
using Newtonsoft.Json.Linq;

namespace GarriDex.UI.Create
{
    /// <summary>
    /// Dialog for creating a new project from a template.
    /// </summary>
    public partial class CreateDialog : DialogWindowVersioningWorkaround
    {
        /// <summary>
        /// Fallback templates, shown at startup and whenever a version's package.json has no
        /// egret.templates section.
        /// </summary>
        private List<EgretProjectTemplate> defaultTemplates = new List<EgretProjectTemplate>()
        {
            new EgretProjectTemplate("empty" , "空 Egret 项目" ),
            new EgretProjectTemplate("core"  , "Egret 游戏项目"),
            new EgretProjectTemplate("gui"   , "Egret GUI 项目")
        };

        public string SelectedVersion
        {
            get
            {
                // The combo box is bound to EgretVersions itself, so its index maps directly into
                // that list.
                int index = this.CBVersions.SelectedIndex;
                if(index < 0)
                {
                    // With no selection (index -1), the host's current EgretVersion is used.
                    return EgretHost.EgretVersion;
                }
                var version = EgretHost.EgretVersions[index];
                return version.Version;
            }
        }

        public string TemplateName
        {
            get
            {
                int index = this.Templates.SelectedIndex;
                if(index < 0)
                {
                    // With no template selected, callers receive an empty string rather than null.
                    return "";
                }
                // The cast holds because every ItemsSource assigned to Templates yields
                // EgretProjectTemplate objects.
                var template = this.Templates.SelectedItem as EgretProjectTemplate;
                return template.Name;
            }
        }

        /// <summary>
        /// Constructor that initializes interface elements
        /// </summary>
        public CreateDialog()
        {
            this.InitializeComponent();
            this.ImportWizardTitle.Text = GarriDex.Resources.CreateNewEgretProject;
            // WPF throws if ItemsSource is set while Items still holds entries, so Items is
            // cleared first.
            Templates.Items.Clear();
            Templates.ItemsSource = defaultTemplates;

            this.CBVersions.ItemsSource = EgretHost.EgretVersions;
            // The handler is attached before SelectedIndex is set to 0, so the first version's
            // templates load as the dialog opens.
            this.CBVersions.SelectionChanged += this.CBVersions_SelectionChanged;
            this.CBVersions.SelectedIndex = 0;
        }

        private void CBVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = this.CBVersions.SelectedIndex;
            if (index < 0) return;
            var version = EgretHost.EgretVersions[index];
            var file = Path.Combine(version.Root, "package.json");
            // When package.json is missing, only a message is shown, and the template list keeps
            // whatever it showed before.
            if (File.Exists(file) == false)
            {
                MessageBox.Show("GarriDex 不支持您选择的引擎");
                return;
            }
            var json = File.ReadAllText(file, Encoding.UTF8);
            var obj = JObject.Parse(json);
            JToken egret = null;
            if (!obj.TryGetValue("egret", out egret))
            {
                Templates.ItemsSource = defaultTemplates;
                return;
            }
            JToken temps = null;
            if (!(egret as JObject).TryGetValue("templates", out temps))
            {
                Templates.ItemsSource = defaultTemplates;
                return;
            }
            // Each entry must have "name"; "displayName" may be absent. For example,
            // [{"name":"game","displayName":"Game"},{"name":"blank"}] lists "Game" and "blank".
            var templates = temps as JArray;
            Templates.ItemsSource = from t in templates
                                    select new EgretProjectTemplate(
                                        t["name"].Value<string>(), 
                                        t["displayName"]?.Value<string>());
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For a modal dialog, setting DialogResult also closes the window.
            this.DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }

    /// <summary>
    /// One template choice. Name selects the icon and is what the dialog returns, while DisplayName
    /// is the list text.
    /// </summary>
    public class EgretProjectTemplate
    {
        private string _name;
        private string _displayName;

        public EgretProjectTemplate(string name, string displayName)
        {
            _name = name;
            _displayName = displayName;
        }

        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                // Example: the name "core" maps to Resources/Icons/core.png in this assembly.
                var path = "pack://application:,,,/GarriDex;component/Resources/Icons/"
                         + _name
                         + ".png";
                try
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
                }
                catch
                {
                    // If building the image from the name-based URI throws, the empty template's
                    // icon is used.
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/GarriDex;component/Resources/Icons/empty.png"));
                }
            }
        }

        public string DisplayName
        {
            get
            {
                // Templates without a displayName, such as package.json entries lacking it, show
                // their raw name.
                return _displayName ?? _name;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }
    }
}
