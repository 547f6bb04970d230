/*
 * Resource entry models. Each ResItem has a file name, a name, a URL and one of six ResType kinds.
 * ImageItem adds a Scale9Grid string for images.
 */
using System;

namespace GarriDex.Tools.Res.Models
{
    enum ResType
    {
        image, json, text, sheet, font, sound
    }

    class ResItem
    {
        public string FileName
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public ResType Type
        {
            get;
            set;
        }
    }

    class ImageItem : ResItem
    {
        public string Scale9Grid
        {
            get;
            set;
        }
    }
}
