/*
 * Adds a clickable button band below a Grasshopper component. Layout grows the component by 22
 * units and keeps that band as ButtonBounds, Render draws the caption there as a grey capsule, and
 * a mouse-down inside the band raises ButtonPressed in place of the default handling.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Drawing;

namespace GlassHopper.Attributes
{
    public class ComponentOneButtonAttributes : GH_ComponentAttributes
    {
        private string _text;

        public delegate void ButtonPressedHandler();

        public ComponentOneButtonAttributes(GH_Component owner, string text) : base(owner)
        {
            _text = text;
        }

        public event ButtonPressedHandler ButtonPressed;

        public string Text
        {
            get => _text;
            set
            {
                // Only a changed caption triggers a canvas redraw, so assigning the same text
                // again costs nothing.
                if (_text != value)
                {
                    _text = value;
                    Instances.InvalidateCanvas();
                }
            }
        }

        private RectangleF ButtonBounds { get; set; }

        protected override void Layout()
        {
            base.Layout();

            RectangleF bounds = Bounds;
            // For example, bounds at Y 0 and height 60 become height 82, the band starts at Y 60,
            // and Inflate(-2, -2) leaves it 18 high and 4 narrower.
            bounds.Height += 22;

            RectangleF buttonTextBounds = bounds;
            buttonTextBounds.Y = buttonTextBounds.Bottom - 22;
            buttonTextBounds.Height = 22;
            buttonTextBounds.Inflate(-2, -2);
            Bounds = bounds;
            ButtonBounds = buttonTextBounds;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule textCapsule = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, GH_Palette.Grey, _text, 2, 0);
                textCapsule.Render(graphics, Selected, Owner.Locked, false);
                textCapsule.Dispose();
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (ButtonBounds.Contains(e.CanvasLocation))
            {
                // Returning here skips base.RespondToMouseDown, so a click in the band does not
                // also reach the default handling.
                ButtonPressed?.Invoke();
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Raises the same handlers as a click, with no mouse event needed.
        /// </summary>
        public void RaiseButtonEvent()
        {
            ButtonPressed?.Invoke(); 
        }
    }
}
