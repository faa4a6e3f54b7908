/*
 * Draws a fixed-width left navigation strip with an accent badge and title, a stack of rows that
 * each pair a glyph with a label, and a footer line. It turns mouse presses into a selected row
 * index. OnPaint and HitItem use the same row geometry, with the first row at 56 and 44 pixels per
 * row, so the painted rows and the clickable bands line up. A press leaves exactly one item
 * selected, queues a repaint, then raises ItemClicked with that row's index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TotpAuthenticator
{
    public class SidebarPanel : Panel
    {
        /// <summary>
        /// List order is the index that ItemClicked passes. OnPaint draws rows in this order and
        /// HitItem tests them in this order, so appending an item extends both.
        /// </summary>
        public List<SidebarItem> Items = new List<SidebarItem>();
        /// <summary>
        /// Raised only for presses inside a row, after the selection has changed and a repaint has
        /// been queued.
        /// </summary>
        public event System.Action<int> ItemClicked;
        Font fLabel = new Font("Segoe UI", 9F);
        Font fGlyph = new Font("Segoe MDL2 Assets", 11F);
        Font fTitle = new Font("Segoe UI", 8.75F, FontStyle.Bold);
        Font fFooter = new Font("Segoe UI", 7F);

        public SidebarPanel()
        {
            // The panel is owner-drawn and double-buffered. ResizeRedraw repaints on resize, so
            // the footer follows Height and the title clip follows Width.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Dock = DockStyle.Left;
            Width = 158;
            BackColor = Color.White;
            Items.Add(new SidebarItem("\uE77B", "Accounts"));
            Items.Add(new SidebarItem("\uE72E", "Protection"));
            Items.Add(new SidebarItem("\uE898", "Backup"));
            Items.Add(new SidebarItem("\uE946", "About"));
            Items.Add(new SidebarItem("\uE713", "Settings"));
            Items.Add(new SidebarItem("\uE753", "Cloud Account"));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush acc = new SolidBrush(UiTheme.Accent))
            {
                // Accent circle 22 pixels across at 14,16. The glyph below is centred in the same
                // rectangle so that it sits inside the circle.
                g.FillEllipse(acc, 14, 16, 22, 22);
            }
            using (SolidBrush wbr = new SolidBrush(Color.White))
            using (Font f = UiTheme.IconFont(10F))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                g.DrawString("\uE72E", f, wbr, new RectangleF(14, 16, 22, 22), sf);
            }
            using (StringFormat sfLeft = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            using (SolidBrush titleBr = new SolidBrush(UiTheme.TextDark))
            {
                // The title stays on one line and ends in an ellipsis when the panel is narrower
                // than the text.
                g.DrawString("Easy Authenticator", fTitle, titleBr, new RectangleF(42, 20, Width - 50, 20), sfLeft);
            }

            // Row i starts at y = 56 + 44*i, and its drawn box is 36 pixels tall, which leaves an
            // 8-pixel gap; for example, row 2 spans 144 to 180.
            const int top = 56, itemH = 44;
            for (int i = 0; i < Items.Count; i++)
            {
                SidebarItem it = Items[i];
                Rectangle item = new Rectangle(8, top + i * itemH, Width - 16, itemH - 8);
                if (it.Selected)
                {
                    using (GraphicsPath p = UiTheme.RoundRect(item, 8))
                    using (SolidBrush sel = new SolidBrush(UiTheme.AccentSoft))
                    {
                        g.FillPath(sel, p);
                    }
                }
                // A selected row gets accent text on a soft accent rounded box, and the other rows
                // are drawn in gray.
                Color c = it.Selected ? UiTheme.AccentText : UiTheme.IconGray;
                using (SolidBrush tBr = new SolidBrush(c))
                {
                    g.DrawString(it.Glyph, fGlyph, tBr, 20, top + i * itemH + 9);
                    g.DrawString(it.Label, fLabel, tBr, 52, top + i * itemH + 9);
                }
            }

            // The footer is anchored 30 pixels above the bottom edge.
            using (SolidBrush footerBr = new SolidBrush(Color.FromArgb(160, 165, 180)))
            {
                g.DrawString("OFFLINE  •  LOCAL STORAGE", fFooter, footerBr, 14, Height - 30);
            }
        }

        /// <summary>
        /// Finds the row under the point by Y alone and ignores X. Each band covers the whole
        /// 44-pixel slot, gap included, so Y=100 gives 1 (band 100 to 143). Points above 56 or
        /// below 56+44*Count give -1. These constants must match OnPaint.
        /// </summary>
        private int HitItem(Point p)
        {
            int top = 56, itemH = 44;
            for (int i = 0; i < Items.Count; i++)
            {
                if (p.Y >= top + i * itemH && p.Y < top + i * itemH + itemH) return i;
            }
            return -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int hit = HitItem(e.Location);
            if (hit < 0) return;
            // Clearing every item first keeps at most one selected. Pressing the row that is
            // already selected still raises the event.
            foreach (SidebarItem it in Items) it.Selected = false;
            Items[hit].Selected = true;
            Invalidate();
            if (ItemClicked != null) ItemClicked(hit);
        }
    }
}
