/*
 * Adds a strip showing the signed-in organization and a clickable button below a Grasshopper
 * component's box. Layout grows the base bounds downward, adding the organization strip only while
 * AuthComponentBase reports a session. It caches the two rectangles that Render draws and
 * RespondToMouseDown hit-tests, so all three work from the same fields. A button click raises
 * ButtonPressed. A click on the strip opens a menu when there is more than one organization;
 * picking one stores it, re-solves the owner and redraws the canvas.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using GlassHopper.Components;
using GlassHopper.Resources;
using GlassHopper.Definitions.Apps.Users;

namespace GlassHopper.Attributes
{
    public class ComponentComboPlusButtonAttributes : GH_ComponentAttributes
    {
        public delegate void ButtonPressedHandler();
        /// <summary>
        /// Raised with no arguments when a mouse-down falls inside the button rectangle;
        /// subscribers run inside that mouse-down call.
        /// </summary>
        public event ButtonPressedHandler ButtonPressed;

        private const int _buttonHeight = 22;
        private const int _orgHeight = 18;
        private const int _padding = 2;

        private readonly string _text;
        private RectangleF _buttonBounds;
        private RectangleF _orgBounds;
        /// <summary>
        /// The organization menu that is open, or null; its Closed handler disposes it and resets
        /// this field, and opening a new menu closes the old one first.
        /// </summary>
        private ContextMenuStrip _orgMenu;

        public ComponentComboPlusButtonAttributes(GH_Component owner, string text) : base(owner)
        {
            _text = text;
        }

        /// <summary>
        /// Returns the pixel width of one line of text in the Grasshopper standard font without
        /// padding; Layout uses it to keep the box wide enough for the organization label.
        /// </summary>
        private static float MeasureGhTextWidth(string text)
        {
            // Use GH-specific font
            var font = GH_FontServer.Standard;
            var size = System.Windows.Forms.TextRenderer.MeasureText(
                text, font, new Size(int.MaxValue, int.MaxValue), 
                System.Windows.Forms.TextFormatFlags.NoPadding | TextFormatFlags.SingleLine
            );
            return size.Width;
        }

        protected override void Layout()
        {
            base.Layout();

            RectangleF baseRect = Bounds;

            // The added height is 22 for the button, plus 18 for the organization strip when
            // signed in; e.g. a base height of 50 becomes 90 when signed in and 72 otherwise.
            float extraHeight = _buttonHeight;
            if (AuthComponentBase.IsAuthenticated()) extraHeight += _orgHeight;
            baseRect.Height += extraHeight;

            // The label width, plus 16 for the arrow drawn at the right, plus 8 of padding; a
            // narrower box is widened to this, keeping its X, Y and new height.
            float minWidth = MeasureGhTextWidth(GetOrganizationLabel()) + 16 + _padding * 4;
            if (baseRect.Width < minWidth)
            {
                baseRect = new RectangleF(baseRect.X, baseRect.Y, minWidth, baseRect.Height);
            }

            // Despite its name, this is the top of the organization strip: 40 above the bottom
            // when signed in. The strip spans bottom-40 to bottom-22 and the button the last 22,
            // each inset by 2 on every side.
            float buttonY = baseRect.Bottom - _buttonHeight - (AuthComponentBase.IsAuthenticated() ? _orgHeight : 0);

            // When signed out the strip gets empty bounds, so DrawOrganization returns early and
            // the strip's Contains test in RespondToMouseDown never matches.
            if (AuthComponentBase.IsAuthenticated())
            {
                _orgBounds = new RectangleF(
                    baseRect.X + _padding,
                    buttonY + _padding,
                    baseRect.Width - _padding * 2,
                    _orgHeight - _padding * 2
                );
            }
            else _orgBounds = RectangleF.Empty;

            _buttonBounds = new RectangleF(
                baseRect.X + _padding,
                baseRect.Bottom - _buttonHeight + _padding,
                baseRect.Width - _padding * 2,
                _buttonHeight - _padding * 2
            );

            // Writing the grown rectangle back makes the added strips part of the component box on
            // the canvas.
            Bounds = baseRect;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // Drawing only on the Objects channel puts the strips in the same pass as the
            // component body instead of repeating them on every channel.
            if (channel == GH_CanvasChannel.Objects)
            {
                DrawOrganization(graphics);
                DrawButton(graphics);
            }
        }

        /// <summary>
        /// Signed out gives "Org: ---", no organizations "Org: &lt;default&gt;", one organization
        /// its company name, and several the name of the selected one.
        /// </summary>
        private static string GetOrganizationLabel()
        {
            if (!AuthComponentBase.IsAuthenticated()) return "Org: ---";
            var orgs = AuthComponentBase.GetOrganizations();
            if (orgs.Count == 0) return "Org: <default>";
            if (orgs.Count == 1) return "Org: " + orgs[0].CompanyName;
            return "Org: " + AuthComponentBase.GetUserOrganizationName();
        }

        private void DrawOrganization(Graphics g)
        {
            // Skipped when signed out (empty bounds) or when the inset leaves less than 4 units,
            // e.g. a box so narrow that its width minus 4 falls below 4.
            if (_orgBounds.IsEmpty || _orgBounds.Width < 4 || _orgBounds.Height < 4) return;

            var orgs = AuthComponentBase.IsAuthenticated() ? AuthComponentBase.GetOrganizations() : new List<OrganizationDto>();
            // A black capsule and black arrow mark the strip as clickable only when there are
            // several organizations; otherwise it is white with a grey arrow.
            var pal = orgs.Count > 1 ? GH_Palette.Black : GH_Palette.White;

            var label = GetOrganizationLabel();
            using (var capsule = GH_Capsule.CreateTextCapsule(
                _orgBounds, _orgBounds, pal, label, 2, 0
            ))
            {
                capsule.Render(g, Selected, Owner.Locked, false);
                // Label + down arrow to indicate multiple options
                g.DrawString("▼", GH_FontServer.Standard, orgs.Count > 1 ? Brushes.Black : Brushes.Gray, _orgBounds, GH_TextRenderingConstants.FarCenter);
            }
        }

        private void DrawButton(Graphics g)
        {
            using (var capsule = GH_Capsule.CreateTextCapsule(
                _buttonBounds, _buttonBounds, GH_Palette.Grey, _text, 2, 0
            ))
            {
                capsule.Render(g, Selected, Owner.Locked, false);
            }
        }

        // Handle mouse events
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The button is tested first. Its bounds and CanvasLocation are both in canvas
            // coordinates, so no conversion is needed.
            if (_buttonBounds.Contains(e.CanvasLocation))
            {
                ButtonPressed?.Invoke();
                return GH_ObjectResponse.Handled;
            }
            // A click on the strip is reported as handled even with one or no organization, so it
            // never reaches the base behaviour; the menu opens only for two or more.
            if (_orgBounds.Contains(e.CanvasLocation))
            {
                if (AuthComponentBase.GetOrganizations()?.Count > 1) ShowOrganizationMenu(sender, e);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        private void ShowOrganizationMenu(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent)
        {
            _orgMenu?.Close();
            // Build menu BEFORE showing it
            _orgMenu = new ContextMenuStrip { ShowImageMargin = false };
            foreach (var org in AuthComponentBase.GetOrganizations())
            {
                var item = new ToolStripMenuItem(org.CompanyName)
                {
                    Checked = AuthComponentBase.GetUserOrganizationId() == org.Id
                };
                item.Click += (_, _) => // Each item's entire purpose is to trigger this with different data
                {
                    // Stores the choice, then expires the owner so it solves again with the new
                    // organization, and invalidates the canvas so the label is redrawn.
                    AuthComponentBase.SetUserOrganizationId(org.Id);
                    Owner.ExpireSolution(true);
                    canvas.Invalidate();
                    _orgMenu?.Close();
                };
                _orgMenu.Items.Add(item);
            }

            // Open menu below the button
            var screenLoc = new Point(
                (int)((_orgBounds.Left - canvas.Viewport.VisibleRegion.X) * canvas.Viewport.Zoom),
                (int)((_orgBounds.Bottom - canvas.Viewport.VisibleRegion.Y) * canvas.Viewport.Zoom)
            );

            // The menu is anchored at the strip's bottom-left corner in control pixels: the canvas
            // coordinate minus the visible region's origin, times the zoom. E.g. left 100, origin
            // 40 and zoom 2 give x = 120.
            _orgMenu.Show(canvas, screenLoc);
            // Subscribed only while the menu is open: any pan or zoom closes the menu so it does
            // not drift away from the strip, and the Closed handler removes the subscription.
            canvas.ViewportChanged += Canvas_ZoomOrPanChanged;
            _orgMenu.Closed += (s, e) =>
            {
                canvas.ViewportChanged -= Canvas_ZoomOrPanChanged;
                ((ContextMenuStrip)s).Dispose();
                _orgMenu = null;
            };
        }

        private void Canvas_ZoomOrPanChanged(object sender, GH_CanvasViewportChangedEventArgs e)
        {
            _orgMenu?.Close();
        }
    }
}
