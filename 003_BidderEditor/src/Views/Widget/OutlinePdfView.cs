/*
 * WinForms PdfBrowser subclass that sets its designer layout: font autoscaling, a 10-pixel margin
 * and a 617 by 628 size. It also disposes its component container. The Type helper clips a given
 * control to an eight-point rounded closed curve.
 */
using Core.UI.Pdf;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BidderEditor.Views.Widget
{
    public class OutlinePdfView : PdfBrowser
    {
        private IContainer components;

        public OutlinePdfView()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cuts each corner at 1/ratio of the width and height. For a 100x60 control with ratio 10,
        /// the top edge runs from (10,0) to (90,0) and the left edge from (0,6) to (0,54). Tension
        /// controls how rounded the curve is, and the new Region clips both drawing and
        /// hit-testing.
        /// </summary>
        private void Type(Control sender, int ratio, double tension)
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            graphicsPath.AddClosedCurve(new Point[]
            {
                new Point(0, sender.Height / ratio),
                new Point(sender.Width / ratio, 0),
                new Point(sender.Width - sender.Width / ratio, 0),
                new Point(sender.Width, sender.Height / ratio),
                new Point(sender.Width, sender.Height - sender.Height / ratio),
                new Point(sender.Width - sender.Width / ratio, sender.Height),
                new Point(sender.Width / ratio, sender.Height),
                new Point(0, sender.Height - sender.Height / ratio)
            }, (float)tension);
            sender.Region = new Region(graphicsPath);
        }

        private void OutlinePdfView_Layout(object sender, LayoutEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not when a finalizer runs.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// SuspendLayout and ResumeLayout(false) batch these property changes so they cause no
        /// layout pass of their own.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // OutlinePdfView
            // 
            AutoScaleDimensions = new SizeF(11f, 21f);
            AutoScaleMode = AutoScaleMode.Font;
            Margin = new Padding(10);
            Name = "OutlinePdfView";
            Size = new System.Drawing.Size(617, 628);
            Layout += new LayoutEventHandler(OutlinePdfView_Layout);
            ResumeLayout(false);
        }
    }
}
