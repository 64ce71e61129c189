// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: TextBox (with placeholder), NumberBox, AutoSuggestBox.
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    /// <summary>A text box that shows <see cref="PlaceholderText"/> while it is empty.</summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
            nameof(PlaceholderText), typeof(string), typeof(TextBox),
            new PropertyMetadata("", (d, e) => ((TextBox)d)._placeholder?.InvalidateVisual()));

        private PlaceholderAdorner? _placeholder;

        public TextBox()
        {
            Loaded += (_, _) =>
            {
                if (_placeholder != null)
                    return;
                var layer = AdornerLayer.GetAdornerLayer(this);
                if (layer == null)
                    return;
                _placeholder = new PlaceholderAdorner(this);
                layer.Add(_placeholder);
            };
            TextChanged += (_, _) => _placeholder?.InvalidateVisual();
            IsVisibleChanged += (_, _) => _placeholder?.InvalidateVisual();
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        private sealed class PlaceholderAdorner : Adorner
        {
            private readonly TextBox _box;

            public PlaceholderAdorner(TextBox box) : base(box)
            {
                _box = box;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (!string.IsNullOrEmpty(_box.Text) || string.IsNullOrEmpty(_box.PlaceholderText) || !_box.IsVisible)
                    return;
                var text = new FormattedText(_box.PlaceholderText, CultureInfo.CurrentUICulture, _box.FlowDirection,
                    new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch), _box.FontSize,
                    Brushes.Gray, VisualTreeHelper.GetDpi(_box).PixelsPerDip)
                {
                    MaxTextWidth = Math.Max(1, _box.ActualWidth - _box.Padding.Left - _box.Padding.Right - 8),
                    MaxLineCount = 1,
                    Trimming = TextTrimming.CharacterEllipsis
                };
                double top = _box.VerticalContentAlignment == VerticalAlignment.Top
                    ? _box.BorderThickness.Top + _box.Padding.Top + 1
                    : Math.Max(0, (_box.ActualHeight - text.Height) / 2);
                drawingContext.DrawText(text, new Point(_box.BorderThickness.Left + _box.Padding.Left + 3, top));
            }
        }
    }

    /// <summary>A text box holding a number: <see cref="Value"/> follows the text and the text follows <see cref="Value"/>.</summary>
    public class NumberBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(NumberBox),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumberBox)d).OnValueChanged()));

        private bool _syncing;

        public NumberBox()
        {
            TextChanged += (_, _) =>
            {
                if (_syncing)
                    return;
                if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
                    Sync(() => Value = value);
            };
            LostFocus += (_, _) => OnValueChanged();
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void OnValueChanged()
        {
            if (_syncing)
                return;
            string text = Value.ToString(CultureInfo.CurrentCulture);
            if (Text != text)
                Sync(() => Text = text);
        }

        private void Sync(Action action)
        {
            _syncing = true;
            try { action(); }
            finally { _syncing = false; }
        }
    }

    /// <summary>A search text box (upstream also lists suggestions; ValdeTec only filters on TextChanged).</summary>
    public class AutoSuggestBox : TextBox
    {
    }
}
