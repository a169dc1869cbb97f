using System;
using System.Drawing;
using System.Windows.Forms;
using GARDENIA.Comm.KXComm;
using GARDENIA.Common;
using GARDENIA.Core;

namespace GARDENIA.UI
{
    /// <summary>
    /// The response of one module with its EQ band points and crossover points; a point is
    /// dragged to change its band or filter.
    /// </summary>
    public class EQView : UserControl
    {
        private readonly ComboBox moduleSelector = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly EQGraphicPanel graphicPanel = new EQGraphicPanel { Dock = DockStyle.Fill };
        private ModuleBase[] modules = new ModuleBase[0];
        private EQGraphicPoint dragPoint;

        public EQView()
        {
            Controls.Add(graphicPanel);
            Controls.Add(moduleSelector);
            moduleSelector.SelectedIndexChanged += (s, e) => graphicPanel.Invalidate();
            graphicPanel.Paint += GraphicPanel_Paint;
            graphicPanel.Resize += (s, e) => UpdateUIFromData();
            graphicPanel.MouseDown += GraphicPanel_MouseDown;
            graphicPanel.MouseMove += GraphicPanel_MouseMove;
            graphicPanel.MouseUp += (s, e) => dragPoint = null;
        }

        public ModuleBase currModule
        {
            get { return moduleSelector.SelectedIndex >= 0 ? modules[moduleSelector.SelectedIndex] : null; }
        }

        public void Binding(MController mController)
        {
            modules = mController.currEffectorModel.nonSystemModules;
            moduleSelector.Items.Clear();
            foreach (ModuleBase module in modules)
            {
                moduleSelector.Items.Add(KXCommProtocol.GetModuleName(module.moduleIndex));
                module.eventBus.RegisterHandler(ModuleEventHandler);
            }
            moduleSelector.SelectedIndex = 0;
            UpdateUIFromData();
        }

        public void SelectModule(int index)
        {
            moduleSelector.SelectedIndex = index;
        }

        /// <summary>
        /// The points are laid out again for the view's size.
        /// </summary>
        public void UpdateUIFromData()
        {
            if (graphicPanel.Width > 0 && graphicPanel.Height > 0)
            {
                EQGraphicHelper.CreateCurrInstance(graphicPanel.ClientSize);
            }
            foreach (ModuleBase module in modules)
            {
                module.InitEQGraphic();
            }
            graphicPanel.Invalidate();
        }

        private void ModuleEventHandler(object sender, EventBusArgs e)
        {
            if (e.type == EventType.EQGraphicNeedToBeUpdated || e.type == EventType.CurrEQChangedFromGraphic
                || e.type == EventType.XPFChangedFromGraphic)
            {
                graphicPanel.Invalidate();
            }
        }

        private void GraphicPanel_Paint(object sender, PaintEventArgs e)
        {
            if (currModule != null && currModule.eqGraphic != null)
            {
                currModule.eqGraphic.PaintNormal(e.Graphics);
            }
        }

        /// <summary>
        /// Picks the point under the cursor and makes it the active item.
        /// </summary>
        public void GraphicPanel_MouseDown(object sender, MouseEventArgs e)
        {
            ModuleBase module = currModule;
            if (module == null || module.eqGraphic == null || e.Button != MouseButtons.Left)
            {
                return;
            }
            dragPoint = null;
            foreach (EQGraphicPoint point in module.eqGraphic.allPointList)
            {
                if (EQGraphic.CheckPointIsSelected(point.center, e.Location))
                {
                    dragPoint = point;
                }
            }
            EQPoint eqPoint = dragPoint as EQPoint;
            if (eqPoint != null)
            {
                module.activeItem = ActiveItem.EQ;
                module.eqGroup.currEQIndex = eqPoint.eq.index;
            }
            else if (dragPoint != null)
            {
                module.activeItem = dragPoint is HPFPoint ? ActiveItem.HPF : ActiveItem.LPF;
            }
            graphicPanel.Invalidate();
        }

        /// <summary>
        /// A dragged band takes the frequency and gain under the cursor, a dragged filter the
        /// frequency.
        /// </summary>
        public void GraphicPanel_MouseMove(object sender, MouseEventArgs e)
        {
            ModuleBase module = currModule;
            EQGraphicHelper helper = EQGraphicHelper.GetCurrInstance();
            if (dragPoint == null || module == null || e.Button != MouseButtons.Left)
            {
                return;
            }
            EQPoint eqPoint = dragPoint as EQPoint;
            if (eqPoint != null)
            {
                if (!eqPoint.eq.canBeChanged || !module.eqCanBeChanged)
                {
                    return;
                }
                eqPoint.eq.freqIndex = DataUtils.Freq2EQIndex(helper.PanelX2Freq(e.X));
                eqPoint.eq.gainIndex = DataUtils.Gain2EQIndex(helper.PanelY2Gain(e.Y));
                module.UpdateEQFromGraphicPanel(eqPoint.eq);
            }
            else
            {
                XPFilterBase filter = dragPoint is HPFPoint ? (XPFilterBase)module.hpf : module.lpf;
                filter.freqIndex = DataUtils.Freq2FilterIndex(helper.PanelX2Freq(e.X));
                module.UpdateXPFFromGraphicPanel(filter.pFilterType, FilterElement.Freq);
            }
        }

        private class EQGraphicPanel : Panel
        {
            public EQGraphicPanel()
            {
                DoubleBuffered = true;
                BackColor = Color.FromArgb(37, 37, 37);
            }
        }
    }
}
