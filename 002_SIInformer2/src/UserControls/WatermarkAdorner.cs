/*
 * Paints a half-transparent watermark over a control as an adorner. The watermark sits in one
 * ContentPresenter, the adorner's only visual child, which is measured against the control's
 * rendered size and arranged over it. Visibility is bound to the control's IsVisible, and hit
 * testing is off so input reaches the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Documents;

namespace SIInformer2.UserControls
{
    internal class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter _contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            // The margin is the control's left and top margin plus padding, so the watermark
            // starts roughly where the control's own content starts.
            _contentPresenter = new ContentPresenter
                                {
                                    Content = watermark,
                                    Opacity = 0.5,
                                    Margin = new Thickness(
                                        Control.Margin.Left + Control.Padding.Left,
                                        Control.Margin.Top + Control.Padding.Top,
                                        0, 0
                                    ),
                                };

            // Item controls other than ComboBox show the watermark centred in their area; a
            // ComboBox keeps the top-left offset.
            if (Control is ItemsControl && !(Control is ComboBox)) //Could be more elegant, but works
            {
                _contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                _contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            var binding = new Binding("IsVisible") { Source = adornedElement, Converter = new BooleanToVisibilityConverter() };
            SetBinding(VisibilityProperty, binding);
        }

        protected override int VisualChildrenCount { get { return 1; } }

        /// <summary>
        /// The adorned element must be a Control; any other UIElement makes this cast throw,
        /// already in the constructor.
        /// </summary>
        private Control Control { get { return (Control)AdornedElement; } }

        protected override Visual GetVisualChild(int index)
        {
            return _contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
