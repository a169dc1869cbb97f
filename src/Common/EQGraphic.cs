/*
 * Draws the equalizer panel for one module: its frequency response curve, one point per EQ band,
 * high-pass and low-pass filter points, the label of the active item, an EQ-bypass marker, and a
 * small thumbnail of the same curve. InitNormal builds the point objects and the curve from the
 * module, and it must run before the Update and Paint methods that read them. InitThumbnail does
 * the same job for the thumbnail. The Update methods move points to match new filter settings and
 * rewrite the curve's Y values from module.freqResp.amps. Panel coordinates come from
 * EQGraphicHelper.GetCurrInstance(). Pens, brushes, fonts and string formats are static and shared
 * by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;

using GARDENIA.Core;
using GARDENIA.Core.DSP;
using GARDENIA.Tools;

namespace GARDENIA.Common
{
    public class EQGraphic
    {
        /// <summary>
        /// Alpha 128 fades the curve of whichever module is not active. lightGray also uses this
        /// value for its RGB channels.
        /// </summary>
        public const int inactiveCurveColorAlpha = 128;
       private readonly ModuleBase module;
        public static readonly Color deepGray = Color.FromArgb(255, 48, 48, 48);
        public static readonly Color darkGray = Color.FromArgb(255, 64, 64, 64);
        public static readonly Color gray = Color.FromArgb(255, 96, 96, 96);
        public static readonly Color lightGray = Color.FromArgb(255, inactiveCurveColorAlpha, inactiveCurveColorAlpha, inactiveCurveColorAlpha);
        public static readonly Color extremeGray = Color.FromArgb(255, 168, 168, 168);
        public static readonly Pen deepGrayPen = new Pen(deepGray, 1f);
        public static readonly Pen darkGrayPen = new Pen(darkGray, 1f);
        public static readonly Pen grayPen = new Pen(gray, 1f);
        public static readonly Pen lightGrayPen = new Pen(lightGray, 1f);
        public static readonly Pen extremeGrayPen = new Pen(extremeGray, 1f);
        /// <summary>
        /// Shared by all instances. Its Color is set again before every curve draw, so its color at
        /// any moment is whatever the last paint call chose.
        /// </summary>
        public static readonly Pen effectCurvePen = new Pen(Color.FromArgb(244, 179, 179), 1.6f);
        public static readonly Brush whiteBrush = new SolidBrush(Color.White);
        public static readonly Brush eqPointBrush = new SolidBrush(Color.White);
        public static readonly Brush normalEqPointBrush = new SolidBrush(Color.FromArgb(192 + 16, 192, 192, 192));
        public static readonly Brush activeEqPointBrush = new SolidBrush(Color.FromArgb(192, 3, 168, 243));
        public static readonly Brush activeLabelBrush = new SolidBrush(Color.Yellow);
        /// <summary>
        /// The static constructor swaps this font, and labelYOffset, on Windows XP. That is why
        /// these fields are not const.
        /// </summary>
        public static readonly Font labelFont = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
        public static readonly float normalEQRadius = 9f;
        public static readonly float activeEQRadius = 10f;
        public static readonly float normalFilterRadius = 10f;
        public static readonly float activeFilterRadius = 11f;
        public static readonly float labelYOffset = 1f;
        public static readonly float activeLabelYOffset = 12f;
        public static readonly string hpfLabel = "HP";
        public static readonly string lpfLabel = "LP";
        /// <summary>
        /// Alignments are set in the static constructor. Center/Center puts a point's number or
        /// HP/LP label in the middle of its circle.
        /// </summary>
        public static readonly StringFormat pointLabelSf = new StringFormat();
        public static readonly StringFormat activeLabelBelowSf = new StringFormat();
        public static readonly StringFormat activeLabelAboveSf = new StringFormat();

        #region Points
        /// <summary>
        /// Filled by InitNormal. Each is null when the module has no EQ group, no high-pass filter
        /// or no low-pass filter.
        /// </summary>
        EQPoint[] _eqPointList;
        HPFPoint _hpfPoint;
        LPFPoint _lpfPoint;
        /// <summary>
        /// Holds EQ band points first, then the HPF point, then the LPF point, in the order
        /// InitNormal appends them.
        /// </summary>
        EQGraphicPoint[] _allPointList;
        public EQGraphicPoint[] allPointList { get { return _allPointList; } }
        public EQGraphicPoint[] eqPoints { get { return _eqPointList; } }
        public EQGraphicPoint hpfPoint { get { return _hpfPoint; } }
        public EQGraphicPoint lpfPoint { get { return _lpfPoint; } }
        #endregion

        #region Effect Curve
        /// <summary>
        /// One point per key frequency. X comes from the helper's fixed frequency table, and only Y
        /// changes on later updates.
        /// </summary>
        PointF[] effectCurve;
        PointF[]    effectThumbnailCurve;
        #endregion

        public EQGraphic(ModuleBase module_)
        {
            Debug.Assert(module_ != null);
            module = module_;
        }

        /// <summary>
        /// Fetched again on every access, so it can become null between calls. The Init and Paint
        /// entry points that check it return early when it is null.
        /// </summary>
        EQGraphicHelper eqGraphicHelper
        {
            get
            {
                return EQGraphicHelper.GetCurrInstance();
            }
        }

        static EQGraphic()
        {
            pointLabelSf.LineAlignment = StringAlignment.Center;
            pointLabelSf.Alignment = StringAlignment.Center;
            activeLabelBelowSf.LineAlignment = StringAlignment.Near;
            activeLabelBelowSf.Alignment = StringAlignment.Center;
            activeLabelAboveSf.LineAlignment = StringAlignment.Far;
            activeLabelAboveSf.Alignment = StringAlignment.Center;
            if (OSVersionHelper.isWinXP())
            {
                labelYOffset = 0;
                labelFont = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        public void InitNormal()
        {
            if (eqGraphicHelper == null)
                return;

            List<EQGraphicPoint> allPointList = new List<EQGraphicPoint>();

            // Init EQ points
            if (module.eqGroup != null)
            {
                // The array is reallocated only when the band count changes. Each slot still gets
                // a new EQPoint, so no old point objects carry over.
                if (_eqPointList == null || _eqPointList.Length != module.eqGroup.eqBandCount)
                    _eqPointList = new EQPoint[module.eqGroup.eqBandCount];
                for (int i = 0; i < module.eqGroup.eqBandCount; ++i)
                    _eqPointList[i] = new EQPoint(module.eqGroup.eqList[i], eqGraphicHelper.GetEQLocation(module.eqGroup.eqList[i]));
                allPointList.AddRange(_eqPointList);
            }
            else
                _eqPointList = null;

            // Init Filter points
            if (module.hpf != null)
            {
                _hpfPoint = new HPFPoint(module.hpf, eqGraphicHelper.GetFilterLocation(module.hpf));
                allPointList.Add(_hpfPoint);
            }
            else
                _hpfPoint = null;

            if (module.lpf != null)
            {
                _lpfPoint = new LPFPoint(module.lpf, eqGraphicHelper.GetFilterLocation(module.lpf));
                allPointList.Add(_lpfPoint);
            }
            else
                _lpfPoint = null;

            _allPointList = allPointList.ToArray();

            // The curve is built after the points, but it reads module.freqResp.amps, not the
            // point positions.
            InitFreqRespCurve();
        }

        /// <summary>
        /// Builds only the curve. The point fields stay as they were, so an instance set up this
        /// way has no EQ or filter points unless InitNormal was also called.
        /// </summary>
        public void InitSecondaryNormal()
        {
            if (eqGraphicHelper == null)
                return;

            InitFreqRespCurve();
        }

        public void InitThumbnail()
        {
            InitFreqRespThumbnailCurve();
        }

        private void InitFreqRespCurve()
        {
            if (effectCurve == null || effectCurve.Length != FreqResp.keyFreqListLength)
                effectCurve = new PointF[FreqResp.keyFreqListLength];
 
            // Index i lines up freqrespFreq2XTable with freqResp.amps, so both must have at least
            // keyFreqListLength entries.
            for (int i = 0; i < effectCurve.Length; ++i)
                effectCurve[i] = new PointF(eqGraphicHelper.freqrespFreq2XTable[i],
                                            eqGraphicHelper.Gain2PanelY(module.freqResp.amps[i]));
        }

        void InitFreqRespThumbnailCurve()
        {
            if (effectThumbnailCurve == null)
                effectThumbnailCurve = EQGraphicHelper.InitThumbnailCurve();
            EQGraphicHelper.UpdateRespFreqThumbnailCurve(effectThumbnailCurve, module.freqResp.amps);
        }

        public void UpdateEQ(EQ eq)
        {
            // Band eq.index must already have a point from InitNormal. Only that one point moves;
            // the rest are left in place.
            Debug.Assert(_eqPointList != null && eq != null && eq.index < _eqPointList.Length);

            _eqPointList[(int)eq.index].center = eqGraphicHelper.GetEQLocation(eq);

            // The curve shows module.freqResp.amps as they are at this moment, so those amplitudes
            // must be recalculated before this call to match the moved point.
            UpdateFreqRespCurve();
        }

        public void UpdateXPF(XPFilterType xpFilterType)
        {
            // Any value other than HighPass is treated as low-pass. The matching point must exist,
            // or the assignment throws.
            if (xpFilterType == XPFilterType.HighPass)
                _hpfPoint.center = eqGraphicHelper.GetFilterLocation(module.hpf);
            else
                _lpfPoint.center = eqGraphicHelper.GetFilterLocation(module.lpf);

            UpdateFreqRespCurve();
        }

        public void UpdateEQGroup()
        {
            Debug.Assert(_eqPointList != null && module.eqGroup.eqBandCount == _eqPointList.Length);

            // Assumes the band count has not changed since InitNormal. If it has, InitNormal is
            // needed to rebuild the array.
            for (int i = 0; i < module.eqGroup.eqBandCount; ++i)
                _eqPointList[i].center = eqGraphicHelper.GetEQLocation(module.eqGroup.eqList[i]);

            UpdateFreqRespCurve();
        }

        public void UpdateNormalRespFreqCurve()
        {
            // Does nothing until InitFreqRespCurve has created the curve. X values are left alone
            // because the frequency positions do not move.
            if (effectCurve != null)
            {
                for (int i = 0; i < effectCurve.Length; ++i)
                    effectCurve[i].Y = eqGraphicHelper.Gain2PanelY(module.freqResp.amps[i]);
            }
        }

        public void UpdateThumbnailCurve()
        {
            if (effectThumbnailCurve != null)
                EQGraphicHelper.UpdateRespFreqThumbnailCurve(effectThumbnailCurve, module.freqResp.amps);
        }

        public void UpdateFreqRespCurve()
        {
            UpdateNormalRespFreqCurve();
            UpdateThumbnailCurve();
        }

        public void PaintNormal(Graphics graphics)
        {
            if (eqGraphicHelper == null)
                return;

            // The background goes first so the curve, points and labels in PaintForeground draw
            // over it.
            eqGraphicHelper.PaintBackground(graphics);
            PaintForeground(graphics);
        }

        public void PaintNormalBackground(Graphics graphics)
        {
            if (eqGraphicHelper == null)
                return;

            eqGraphicHelper.PaintBackground(graphics);
        }

        public void PaintNormalFreqRespInactiveCurve(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            effectCurvePen.Color = Color.FromArgb(inactiveCurveColorAlpha, module.themeColor);
            // Tension 0 draws straight segments between the sampled points rather than a smoothed
            // spline.
            graphics.DrawCurve(effectCurvePen, effectCurve, 0);
        }

        public void PaintSecondaryNormalFreqResp(Graphics graphics, bool isActive)
        {
            effectCurvePen.Color = isActive ? module.themeColor : Color.FromArgb(inactiveCurveColorAlpha, module.themeColor);
            graphics.DrawCurve(effectCurvePen, effectCurve, 0);
        }

        public void PaintThumbnail(Graphics graphics)
        {
            if (eqGraphicHelper == null)
                return;

            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

            effectCurvePen.Color = module.themeColor;
            // The clip keeps thumbnail lines inside ThumbnailClipRect and is cleared afterwards so
            // later drawing on the same Graphics is not cut off.
            graphics.SetClip(EQGraphicHelper.ThumbnailClipRect);
            graphics.DrawLines(effectCurvePen, effectThumbnailCurve);
            graphics.ResetClip();
        }

        public void PaintForeground(Graphics graphics)
        {
            Debug.Assert(module != null && eqGraphicHelper != null);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // With no secondary graphic, this module is drawn as the active one.
            if (module.secondaryModule == null || module.secondaryModule.eqGraphic == null)
            {
                PaintModuleForegroundGraphic(graphics, true);
                return;
            }

            // The inactive module is painted first and the active one last, so the active curve,
            // points and label end up on top. For example, when the secondary is activated, this
            // curve is faded to alpha 128 and the secondary is drawn in full color with its
            // points.
            if (module.isSecondaryModuleActivated)
            {
                PaintModuleForegroundGraphic(graphics, false);
                module.secondaryModule.eqGraphic.PaintModuleForegroundGraphic(graphics, true);
            }
            else
            {
                module.secondaryModule.eqGraphic.PaintModuleForegroundGraphic(graphics, false);
                PaintModuleForegroundGraphic(graphics, true);
            }
        }

        /// <summary>
        /// The module parameter hides the field inside this method. Theme color and bypass state
        /// come from the argument, while the curve and points drawn are this instance's own.
        /// </summary>
        void PaintModuleForegroundGraphic(Graphics graphics, ModuleBase module, bool isActive)
        {
            effectCurvePen.Color = isActive ? module.themeColor : Color.FromArgb(inactiveCurveColorAlpha, module.themeColor);
            graphics.DrawCurve(effectCurvePen, effectCurve, 0);
            if (isActive)
            {
                PaintAllPoint(graphics);
                if (module.eqGroup.isBypass)
                {
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    eqGraphicHelper.PaintEQPass(graphics);
                    graphics.CompositingQuality = CompositingQuality.Default;
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                }
                PaintActiveLabel(graphics);
            }
        }

        void PaintModuleForegroundGraphic(Graphics graphics, bool isActive)
        {
            effectCurvePen.Color = isActive ? module.themeColor : Color.FromArgb(inactiveCurveColorAlpha, module.themeColor);
            graphics.DrawCurve(effectCurvePen, effectCurve, 0);
            if (isActive)
            {
                PaintAllPoint(graphics);
                // Runs after the points are drawn so the bypass marker appears over them.
                PaintEQBypass(graphics);
                PaintActiveLabel(graphics);
            }
        }

        /// <summary>
        /// Show eq pass label when EQ bypassed.
        /// </summary>
        void PaintEQBypass(Graphics graphics)
        {
            if (module.eqGroup == null || module.eqGroup.isBypass == false)
                return;

            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            eqGraphicHelper.PaintEQPass(graphics);
            // Quality settings go back to Default and SystemDefault, not to whatever values were
            // set before this method.
            graphics.CompositingQuality = CompositingQuality.Default;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
        }

        void PaintAllPoint(Graphics graphics)
        {
            // Drawing order sets stacking: the active item is painted last so it sits above
            // overlapping points. For activeItem values not listed, no points are drawn.
            switch (module.activeItem)
            {
                default:
                    break;

                case ActiveItem.EQ:
                    {
                        if (_hpfPoint != null)
                            PaintFilterPoint(graphics, XPFilterType.HighPass);
                        if (_lpfPoint != null)
                            PaintFilterPoint(graphics, XPFilterType.LowPass);
                        if (_eqPointList != null)
                        {
                            for (int i = 0; i < _eqPointList.Length; ++i)
                            {
                                // Drawn after the loop so the selected band overlaps the others.
                                if (i == module.eqGroup.currEQIndex)
                                    continue;   // skip, because active one draw on the last.
                                PaintEQPoint(graphics, i);
                            }
                            PaintEQPoint(graphics, module.eqGroup.currEQIndex);
                        }
                    }
                    break;
                    
                case ActiveItem.HPF:
                    {
                        if (_eqPointList != null)
                            for (int i = 0; i < _eqPointList.Length; ++i)
                                PaintEQPoint(graphics, i);

                        if (_lpfPoint != null)
                            PaintFilterPoint(graphics, XPFilterType.LowPass);
                        if (_hpfPoint != null)
                            PaintFilterPoint(graphics, XPFilterType.HighPass);
                    }
                    break;

                case ActiveItem.LPF:
                    {
                        if (_eqPointList != null)
                            for (int i = 0; i < _eqPointList.Length; ++i)
                                PaintEQPoint(graphics, i);

                        if (_hpfPoint != null)
                            PaintFilterPoint(graphics, XPFilterType.HighPass);
                        if (_lpfPoint != null)
                            PaintFilterPoint(graphics, XPFilterType.LowPass);
                    }
                    break;
            }
        }

        void PaintEQPoint(Graphics graphics, int index)
        {
            bool isActiveEQ = module.activeItem == ActiveItem.EQ && index == module.eqGroup.currEQIndex;
            EQGraphicPoint point = _eqPointList[index];
            Debug.Assert(point != null);

            if (isActiveEQ)
                graphics.FillEllipse(activeEqPointBrush, point.center.X - activeEQRadius, point.center.Y - activeEQRadius, activeEQRadius * 2F, activeEQRadius * 2F);
            else
                graphics.FillEllipse(normalEqPointBrush, point.center.X - normalEQRadius, point.center.Y - normalEQRadius, normalEQRadius * 2F, normalEQRadius * 2F);

            // Labels are 1-based: band index 0 shows "1". labelYOffset moves the text 1 px down,
            // or 0 on XP.
            graphics.DrawString((index + 1).ToString(), labelFont, whiteBrush,
                                point.center.X, 
                                point.center.Y + labelYOffset,
                                pointLabelSf);
        }

        void PaintFilterPoint(Graphics graphics, XPFilterType filterType)
        {
            bool isActiveFiter = false;
            if (filterType == XPFilterType.HighPass)
                isActiveFiter = module.activeItem == ActiveItem.HPF;
            else if (filterType == XPFilterType.LowPass)
                isActiveFiter = module.activeItem == ActiveItem.LPF;

            // Any type other than HighPass reads the low-pass point, which therefore must not be
            // null.
            PointF center = filterType == XPFilterType.HighPass ? _hpfPoint.center : _lpfPoint.center;
            string filterLabel = filterType == XPFilterType.HighPass ? hpfLabel : lpfLabel;
            if (isActiveFiter)
                graphics.FillEllipse(activeEqPointBrush, center.X - activeFilterRadius, center.Y - activeFilterRadius, activeFilterRadius * 2, activeFilterRadius * 2);
            else
                graphics.FillEllipse(normalEqPointBrush, center.X - normalFilterRadius, center.Y - normalFilterRadius, normalFilterRadius * 2, normalFilterRadius * 2);

            graphics.DrawString(filterLabel, labelFont, whiteBrush, 
                                center.X, 
                                center.Y + labelYOffset, 
                                pointLabelSf);
        }

        void PaintActiveLabel(Graphics graphics)
        {
            // Only one label is drawn, the one for the active item; other activeItem values draw
            // none.
            switch (module.activeItem)
            {
                default:
                    break;

                case ActiveItem.EQ:
                    PaintEQLabel(graphics);
                    break;
                    
                case ActiveItem.HPF:
                    PaintHPFLabel(graphics);
                    break;

                case ActiveItem.LPF:
                    PaintLPFLabel(graphics);
                    break;

            }
        }

        void PaintEQLabel(Graphics graphics)
        {
            Debug.Assert(module.eqGroup != null && _eqPointList != null);
            graphics.DrawString(module.eqGroup.currEQ.label, labelFont, activeLabelBrush,
                                GetActiveEQLabelLocation(_eqPointList, module.eqGroup.currEQ),
                                GetActiveEQLabelSf(module.eqGroup.currEQ));
        }

        void PaintHPFLabel(Graphics graphics)
        {
            Debug.Assert(_hpfPoint != null);
            // With far line alignment, the text's bottom edge sits 12 px above the center. That
            // places it just above the filter circle, whose radius is at most 11 px.
            PointF pos = new PointF(_hpfPoint.center.X, _hpfPoint.center.Y - activeLabelYOffset);

            graphics.DrawString(module.hpf.label, labelFont, activeLabelBrush, pos.X, pos.Y, activeLabelAboveSf);
        }

        void PaintLPFLabel(Graphics graphics)
        {
            Debug.Assert(_lpfPoint != null);
            PointF pos = new PointF(_lpfPoint.center.X, _lpfPoint.center.Y - activeLabelYOffset);
            graphics.DrawString(module.lpf.label, labelFont, activeLabelBrush, pos, activeLabelAboveSf);
        }

        public static PointF GetActiveEQLabelLocation(EQPoint[] eqPoints, EQ activeEQ)
        {
            PointF location = eqPoints[(int)activeEQ.index].center;
            // Below EQ.defGainIndex the label goes 12 px above the point, bottom-aligned. At or
            // above it, the label goes 12 px below, top-aligned. GetActiveEQLabelSf uses the same
            // comparison, and the two must stay in step.
            if (activeEQ.gainIndex < EQ.defGainIndex)
                return new PointF(location.X, location.Y - activeLabelYOffset);
            else
                return new PointF(location.X, location.Y + activeLabelYOffset);
        }

        public static StringFormat GetActiveEQLabelSf(EQ activeEQ)
        {
            return activeEQ.gainIndex < EQ.defGainIndex ? activeLabelAboveSf : activeLabelBelowSf;
        }

        public static bool CheckPointIsSelected(PointF center, Point cursor)
        {
            // Every kind of point uses the active EQ radius of 10 for hit tests, even filter
            // points drawn at 10 or 11. For example, center (100, 50) and cursor (106, 58) are
            // exactly 10 apart and count as selected.
            return CalcDistance(center, cursor) <= activeEQRadius; 
        }

        public static float CalcDistance(PointF pt1, Point pt2)
        {
            PointF pt = new PointF(pt1.X - pt2.X, pt1.Y - pt2.Y);
            // Straight-line distance between a float point and an integer cursor position.
            return (float)Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y);
        }
    }
}
