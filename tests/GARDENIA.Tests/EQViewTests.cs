/*
 * Checks that the EQ graph view places each band and the high-pass point by frequency and gain,
 * and that mouse drags on the view change the bound KX model, its response curve and the events it
 * raises. The view is 800 × 400 and bound to a fresh controller. Every effector event is recorded
 * in effectorEvents so drags can be checked afterwards. The mouse handlers are called directly
 * with a null sender.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GARDENIA.Common;
using GARDENIA.Core;
using GARDENIA.Effectors.KX;
using GARDENIA.UI;
using Xunit;

namespace GARDENIA.Tests
{
    public class EQViewTests
    {
        private readonly MController controller = new MController(new EventBus());
        private readonly EQView view = new EQView { Size = new Size(800, 400) };
        private readonly List<EventBusArgs> effectorEvents = new List<EventBusArgs>();

        public EQViewTests()
        {
            view.Binding(controller);
            // Records every effector event, in order, so tests can take the last one of a given
            // type.
            controller.effectorEvent.RegisterHandler((s, e) => effectorEvents.Add(e));
        }

        private KXEffectorModel model
        {
            get { return (KXEffectorModel)controller.currEffectorModel; }
        }

        private static MouseEventArgs Mouse(PointF point)
        {
            // Coordinates are cut to whole pixels, which is one reason the checks below allow a
            // tolerance.
            return new MouseEventArgs(MouseButtons.Left, 1, (int)point.X, (int)point.Y, 0);
        }

        [Fact]
        public void PointsSitAtTheirFrequencyAndGain()
        {
            // The shared helper converts frequency and gain into panel coordinates, so point
            // positions are compared against it.
            EQGraphicHelper helper = EQGraphicHelper.GetCurrInstance();
            EQGraphicPoint[] points = model.music.eqGraphic.eqPoints;
            Assert.Equal(10, points.Length);
            for (int i = 0; i < points.Length; i++)
            {
                EQ eq = model.music.eqGroup.eqList[i];
                Assert.Equal(helper.Freq2PanelX(eq.freq), points[i].center.X, 3);
                // A fresh model has every band at 0 gain, so all ten points share one height.
                Assert.Equal(helper.Gain2PanelY(0), points[i].center.Y, 3);
            }
            Assert.True(points[0].center.X < points[9].center.X);
            // The music module has no high-pass point. The main module has one, at its HPF
            // frequency.
            Assert.Null(model.music.eqGraphic.hpfPoint);
            Assert.Equal(helper.Freq2PanelX(model.main.hpf.freq), model.main.eqGraphic.hpfPoint.center.X, 3);
        }

        [Fact]
        public void DraggingABandChangesItAndTheResponse()
        {
            EQ band = model.music.eqGroup.eqList[2];
            PointF start = model.music.eqGraphic.eqPoints[2].center;
            // Pressing on a band's point makes it the current band.
            view.GraphicPanel_MouseDown(null, Mouse(start));
            Assert.Equal(2, model.music.eqGroup.currEQIndex);
            // Dragging 100 px up raises the gain into 6 to 12. The response at the band's
            // frequency follows within 0.5, and the point moves within 2 px of the pointer.
            view.GraphicPanel_MouseMove(null, Mouse(new PointF(start.X, start.Y - 100)));
            Assert.InRange(band.gain, 6, 12);
            Assert.InRange(ResponseTests.At(model.music.freqResp, band.freq), band.gain - 0.5, band.gain + 0.5);
            Assert.InRange(model.music.eqGraphic.eqPoints[2].center.Y, start.Y - 102, start.Y - 98);
            EQChangedArgs changed = effectorEvents.OfType<EQChangedArgs>().Last();
            // The last EQ event carries this same band object and the music module index.
            Assert.Same(band, changed.eq);
            Assert.Equal(KXEffectorModel.MusicModuleIndex, changed.moduleIndex);
        }

        [Fact]
        public void DraggingTheHighPassChangesTheLowEnd()
        {
            // Module 1 is the main module, the one that has a high-pass point.
            view.SelectModule(1);
            double before = ResponseTests.At(model.main.freqResp, 100);
            PointF start = model.main.eqGraphic.hpfPoint.center;
            view.GraphicPanel_MouseDown(null, Mouse(start));
            Assert.Equal(ActiveItem.HPF, model.main.activeItem);
            // A purely horizontal drag to the x of 500 Hz sets the HPF frequency to 450 to 550 Hz.
            // The response at 100 Hz then drops by more than 20, and a parameter event names
            // freqParam.
            view.GraphicPanel_MouseMove(null, Mouse(new PointF(EQGraphicHelper.GetCurrInstance().Freq2PanelX(500), start.Y)));
            Assert.InRange(model.main.hpf.freq, 450, 550);
            Assert.True(ResponseTests.At(model.main.freqResp, 100) < before - 20);
            Assert.Contains(effectorEvents.OfType<DataParamChangedArgs>(), e => e.param == model.main.hpf.freqParam);
        }
    }
}
