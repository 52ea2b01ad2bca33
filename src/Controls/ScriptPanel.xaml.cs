/*
 * Panel with three round buttons and a collapsible instruction box that relabels its captions and
 * tooltips on each culture change, switches the buttons between a wide and a narrow layout around
 * a width of 510, and keeps the box's open or closed state in App.Settings. The stored state is
 * read once at initialization and written back whenever the box collapses or expands.
 */
using Selvinex.Common;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melbevex.Controls
{
    public partial class ScriptPanel : UserControl, ILocalizable
    {
        public ScriptPanel()
        {
            InitializeComponent();
            // Registers this panel for culture changes, which reach it through OnCultureChange.
            Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            roundButtonAdd.Caption = "Add".Localize("Hinzufüg.");
            roundButtonAdd.ToolTip = "Add instruction".Localize("Anweisung hinzufügen");
            roundButtonFile.Caption = "File".Localize("Datei");
            roundButtonFile.ToolTip = "Load or save script".Localize("Skript laden oder speichern");
            roundButtonExecute.Caption = "Execute".Localize("Ausführen");
            roundButtonExecute.ToolTip = "Execute script".Localize("Skript ausführen");
            collapsibleBoxScriptItems.Header = "Instructions".Localize("Anweisungen");
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Sizes change only when the helper reports a crossing of the 510 threshold; going
            // wide gives 140-wide buttons with captions, going narrow gives 80-wide buttons with
            // captions hidden.
            if (VisualUtils.WidthChangedOverThreshold(sizeInfo, 510, out bool isWide))
            {
                roundButtonAdd.Width = roundButtonFile.Width = roundButtonExecute.Width = isWide ? 140 : 80;

                roundButtonAdd.IsCaptionVisible = roundButtonFile.IsCaptionVisible = roundButtonExecute.IsCaptionVisible = isWide;
            }
        }

        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            // Skipped in the designer so App.Settings is not read there.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            collapsibleBoxScriptItems.Mode = App.Settings.HistoryItems ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Open;
        }

        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            // Stores true when the box is closed, the same mapping used at initialization.
            App.Settings.HistoryItems = collapsibleBoxScriptItems.Mode == CollapsibleBoxMode.Closed;
        }

        private void OnButtonClickAdd(object sender, RoutedEventArgs e)
        {
            VisualUtils.FindLogicalParent<MainWindow>(this).ShowNotImplemented(roundButtonAdd.Caption);
        }

        private void OnButtonClickFile(object sender, RoutedEventArgs e)
        {
            VisualUtils.FindLogicalParent<MainWindow>(this).ShowNotImplemented(roundButtonFile.Caption);
        }

        private void OnButtonClickExecute(object sender, RoutedEventArgs e)
        {
            VisualUtils.FindLogicalParent<MainWindow>(this).ShowNotImplemented(roundButtonExecute.Caption);
        }
    }
}
