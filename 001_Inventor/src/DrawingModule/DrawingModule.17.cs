using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DrawingModule.UI;
using Inventor;
using PropertyTools;
using PropertyTools.Modules;
using Point2d = Inventor.Point2d;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Forms.TextBox;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
    }
}
