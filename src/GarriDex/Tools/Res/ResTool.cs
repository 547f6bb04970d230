/*
 * Singleton shell for resource tooling. It holds only the shared Instance and a private
 * constructor that prevents other instances.
 */
using EnvDTE80;
using EnvDTE;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using Newtonsoft.Json;
using GarriDex.Helpers;

namespace GarriDex.Tools.Res
{
    class ResTool
    {
        #region Singleton
        public static readonly ResTool Instance = new ResTool();

        private ResTool()
        {

        }
        #endregion
    }
}
