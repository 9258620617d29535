/*
 * Holds part of the drawing module's state and helpers. An options record carries the
 * layout, presentation, profile, sheet-metal, other-part and assembly view settings. A helper
 * orders circular point intents. A status bar writer never lets host failures escape, and a small
 * wrapper exposes a raw window handle to Windows Forms.
 */
using Microsoft.Win32;
using Inventor;
using PropertyTools.Modules;
using DrawingModule.UI;
using System.Windows.Forms;
using System;
using System.Runtime.CompilerServices;

namespace DrawingModule
{
 public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
 {
  private partial record struct MakeDrawingOptions(
   bool BaseViewShaded,
   bool CreateBaseView,
   bool CreateSideView,
   bool IsoViewShaded,
   bool CreateIsoView,
   bool PlacePartsList,
   bool AutoDimension,
   bool ModelDimensions,
   bool ApplyIsoExtentDimensions,
   bool ViewLabelVisibility,
   bool ShowProgress,
   bool MakeIndividualProfileViews,
   bool ProfilesHiddenLinesRemoved,
   bool ProfilesOverridePrecision,
   int ProfilesPrecision,
   DrawingScaleModeOption LayoutScaleMode,
   bool CreatePresentationSheet,
   bool PresentationViewShaded,
   bool PresentationPartsList,
   string LayoutSheetName,
   string PresentationSheetName,
   string TemplatePath,
   int ProfilesBreakSymbolCount,
   double ProfilesBreakGapMm,
   int ProfilesBreakDisplayLevel,
   bool ProfilesBreakStructural,
   bool ProfilesBreakView,
   bool ProfilesBreakIsoView,
   bool PlaceSheetMetalViews,
   bool ShowFrontSideView,
   bool ShowFlatPatternView,
   bool SheetMetalHiddenLinesRemoved,
   bool MakeScaleBigger,
   bool PlaceOtherPartViews,
   bool OtherPartsShowFrontSideView,
   bool OtherPartsHiddenLinesRemoved,
   bool OtherPartsShowIsoView,
   bool OtherPartsIsoShaded,
   bool OtherPartsApplyIsoExtentDimensions,
   bool MakeOtherPartScaleBigger,
   bool PlaceAssemblyViews,
   bool AssemblyShowFrontSideView,
   bool AssemblyHiddenLinesRemoved,
   bool AssemblyShowIsoView,
   bool AssemblyIsoShaded,
   bool AssemblyApplyIsoExtentDimensions,
   bool MakeAssemblyScaleBigger,
   DrawingMode DrawingMode,
   string SheetSizeLabel,
   string OrientationLabel)
  {
   // A layout sheet is needed only for a base or iso view; a side view alone, with both flags
   // false, yields false.
   internal bool CreateLayoutSheet => CreateBaseView || CreateIsoView;
  }

  /// <summary>
  /// Returns a new two-element array each call, with the preferred extreme first: minSide true
  /// gives bottom then top, false gives top then bottom.
  /// </summary>
  internal static PointIntentEnum[] GetCircularPointIntents(bool minSide)
  {
   return minSide
    ? new[] { PointIntentEnum.kCircularBottomPointIntent, PointIntentEnum.kCircularTopPointIntent }
    : new[] { PointIntentEnum.kCircularTopPointIntent, PointIntentEnum.kCircularBottomPointIntent };
  }

  private void UpdateStatusBar(string step)
  {
   try
   {
    // A null step clears the text, and the empty catch keeps any host error from interrupting the
    // drawing build.
    m_host.InventorApp.StatusBarText = step ?? string.Empty;
   }
   catch
   {
   }
  }

  /// <summary>
  /// Lets a raw handle act as an IWin32Window, for Windows Forms calls that take an owner window;
  /// the handle is returned unchanged.
  /// </summary>
  private sealed class MainWindowHandle : IWin32Window
  {
   private readonly IntPtr m_handle;

   internal MainWindowHandle(IntPtr handle)
   {
    m_handle = handle;
   }

   public IntPtr Handle => m_handle;
  }
 }
}
