using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DrawingModule.Properties;
using DrawingModule.UI;
using Inventor;
using PropertyTools;
using PropertyTools.Modules;
using PropertyTools.Utils;
using Point2d = Inventor.Point2d;
using Point3d = Inventor.Point3d;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Forms.TextBox;
using Vector3d = Inventor.Vector3d;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
    }
}
