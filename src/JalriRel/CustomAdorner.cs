/*
 * Draws a supplied image on an element's adorner layer at a stored point and can ask that layer to
 * refresh. The Chat given to the constructor supplies griddy, which locates the adorner layer, and
 * a Title that OnRender overwrites with the current point. SetMousePosition turns a pointer
 * position into an offset from an origin and then updates the layer, which leads to a new render.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using Client;

namespace JalriRel
{
    public class CustomAdorner : Adorner
    {
        Point _position;
        Participant participant;
        Chat chat;
        ImageSource Img;
        private Point _adornerOrigin;

        private Point _adornerOffset;

        public CustomAdorner(UIElement adornedElement, Chat Chat, ImageSource img)
          : base(adornedElement)
        {
            chat = Chat;
            Img = img;
        }

        #region Not Using
        private void CustomAdorner_Drop(object sender, DragEventArgs e)
        {
            MessageBox.Show("up");
        }
        private void Chat_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(chat.griddy);
            try
            {
                // GetAdorners returns null when the element has no adorners, and the foreach cast
                // fails on any adorner that is not a CustomAdorner; the catch swallows either
                // exception.
                Adorner[] arrAdorner = layer.GetAdorners(this.participant);
                foreach (CustomAdorner adorner in arrAdorner)
                {
                    layer.Remove(adorner);
                }
            }
            catch
            {
                // do nothing
            }
        }
        private void griddy_DragLeave(object sender, DragEventArgs e)
        {

        }
        private void adornedElement_DragOver(object sender, DragEventArgs e)
        {
            // Places the image 15 units to the right of and below the pointer position.
            _position = e.GetPosition(this.participant) + new Vector(15, 15);
            this.InvalidateVisual();
            Debug.WriteLine("drag over");

        }
        private void griddy_MouseMove(object Sender, MouseEventArgs e)
        {
            chat.RemoveAllAdorbers();
        }
        #endregion



        public void SetMousePosition(Point position)
        {
            // _adornerOrigin is never assigned in this class, so it stays at (0,0), and a position
            // of (40,25) gives an offset of (40,25).
            _adornerOffset.X = position.X - _adornerOrigin.X;
            _adornerOffset.Y = position.Y - _adornerOrigin.Y;

            UpdatePosition();
        }
        void UpdatePosition()
        {
            // The layer that Participant.RemoveAdorner looks in, wherever griddy sits.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(chat.griddy);
            if (adornerLayer != null)
            {
                adornerLayer.Update(this.AdornedElement);
            }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            chat.Title = _position.ToString();
            // A zero on either axis counts as no position yet, so nothing is drawn and
            // base.OnRender is skipped. Otherwise a 16x16 image at (20,35) fills the rectangle
            // from (20,35) to (36,51).
            if (_position.X == 0 || _position.Y == 0) return;
            drawingContext.DrawImage(Img, new Rect(_position, _position + new Vector(Img.Width, Img.Height)));
            base.OnRender(drawingContext);
        }
    }
}
