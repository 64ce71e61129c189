// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Button, Hyperlink, MenuItem, ToggleSwitch, SymbolIcon.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Wpf.Ui.Common;

namespace Wpf.Ui.Controls
{
    /// <summary>A button that can show an icon before its content and take an accent look (<see cref="Appearance"/>).</summary>
    public class Button : System.Windows.Controls.Button
    {
        private static DataTemplate? _iconTemplate;

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(SymbolRegular), typeof(Button),
            new PropertyMetadata(SymbolRegular.Empty, (d, e) => ((Button)d).OnIconChanged()));

        public static readonly DependencyProperty IconForegroundProperty = DependencyProperty.Register(
            nameof(IconForeground), typeof(Brush), typeof(Button), new PropertyMetadata(null));

        public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
            nameof(Appearance), typeof(ControlAppearance), typeof(Button),
            new PropertyMetadata(ControlAppearance.Secondary, (d, e) => ((Button)d).OnAppearanceChanged()));

        public SymbolRegular Icon
        {
            get => (SymbolRegular)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>Brush of the icon; the button foreground when null.</summary>
        public Brush? IconForeground
        {
            get => (Brush?)GetValue(IconForegroundProperty);
            set => SetValue(IconForegroundProperty, value);
        }

        public ControlAppearance Appearance
        {
            get => (ControlAppearance)GetValue(AppearanceProperty);
            set => SetValue(AppearanceProperty, value);
        }

        private void OnIconChanged()
        {
            if (Icon == SymbolRegular.Empty)
            {
                ClearValue(ContentTemplateProperty);
                return;
            }
            ContentTemplate = _iconTemplate ??= Templates.Parse<DataTemplate>(
                """
                <DataTemplate NS>
                  <StackPanel Orientation="Horizontal">
                    <ui:SymbolIcon VerticalAlignment="Center" Symbol="{Binding Icon, RelativeSource={RelativeSource AncestorType=ui:Button}}">
                      <ui:SymbolIcon.Style>
                        <Style TargetType="ui:SymbolIcon">
                          <Setter Property="Foreground" Value="{Binding IconForeground, RelativeSource={RelativeSource AncestorType=ui:Button}}" />
                          <Style.Triggers>
                            <DataTrigger Binding="{Binding IconForeground, RelativeSource={RelativeSource AncestorType=ui:Button}}" Value="{x:Null}">
                              <Setter Property="Foreground" Value="{Binding Foreground, RelativeSource={RelativeSource AncestorType=ui:Button}}" />
                            </DataTrigger>
                          </Style.Triggers>
                        </Style>
                      </ui:SymbolIcon.Style>
                    </ui:SymbolIcon>
                    <ContentPresenter Margin="6,0,0,0" VerticalAlignment="Center" Content="{Binding Content, RelativeSource={RelativeSource AncestorType=ui:Button}}" />
                  </StackPanel>
                </DataTemplate>
                """);
        }

        /// <summary>Gives accent (Primary) or red (Danger) colours unless the caller set its own.</summary>
        private void OnAppearanceChanged()
        {
            // Only Primary and Danger change anything here, and they only set brushes the caller
            // has not set. Any other value, including a later switch back to Secondary, leaves the
            // current colours in place. WPF-UI instead restyles the button for each
            // ControlAppearance value.
            string? background = Appearance switch
            {
                ControlAppearance.Primary => "AccentFillColorDefaultBrush",
                ControlAppearance.Danger => "PaletteRedBrush",
                _ => null
            };
            if (background == null)
                return;
            if (ReadLocalValue(BackgroundProperty) == DependencyProperty.UnsetValue)
                SetResourceReference(BackgroundProperty, background);
            if (ReadLocalValue(ForegroundProperty) == DependencyProperty.UnsetValue)
                SetResourceReference(ForegroundProperty, "TextOnAccentFillColorPrimaryBrush");
        }
    }

    /// <summary>A link-looking button.</summary>
    public class Hyperlink : Button
    {
        public Hyperlink()
        {
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Cursor = System.Windows.Input.Cursors.Hand;
            SetResourceReference(ForegroundProperty, "AccentFillColorDefaultBrush");
        }
    }

    /// <summary>Menu item (upstream adds an optional symbol icon).</summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    /// <summary>On/off switch; its text says which.</summary>
    public class ToggleSwitch : ToggleButton
    {
        /// <summary>
        /// This stub writes the text On or Off into Content at creation and on every check or
        /// uncheck, replacing any content the caller set. WPF-UI's ToggleSwitch draws a sliding
        /// switch and leaves Content to the caller.
        /// </summary>
        public ToggleSwitch() => Content = "Off";

        protected override void OnChecked(RoutedEventArgs e)
        {
            Content = "On";
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            Content = "Off";
            base.OnUnchecked(e);
        }
    }

    /// <summary>Shows a <see cref="SymbolRegular"/> icon as a glyph of the Segoe MDL2 Assets font.</summary>
    public class SymbolIcon : Control
    {
        private static ControlTemplate? _template;

        // Fluent icon name (without the size suffix) -> Segoe MDL2 Assets code point; the longest matching prefix wins.
        private static readonly (string Name, char Glyph)[] Glyphs =
        {
            ("Add", '\uE710'), ("AppFolder", '\uE8B7'), ("AppsAddIn", '\uE71D'), ("ArrowClockwise", '\uE72C'),
            ("ArrowCounterclockwise", '\uE7A7'), ("ArrowDown", '\uE74B'), ("ArrowExport", '\uE72D'), ("ArrowHookUpLeft", '\uE7A7'),
            ("ArrowLeft", '\uE72B'), ("ArrowRight", '\uE72A'), ("ArrowRotateClockwise", '\uE7AD'), ("ArrowUp", '\uE74A'),
            ("BrightnessHigh", '\uE706'), ("Chat", '\uE8BD'), ("ChevronLeft", '\uE76B'), ("ChevronRight", '\uE76C'),
            ("ClipboardArrowRight", '\uE77F'), ("Copy", '\uE8C8'), ("Cut", '\uE8C6'), ("Delete", '\uE74D'),
            ("DesktopArrowRight", '\uE7F4'), ("DesktopKeyboard", '\uE765'), ("DocumentArrowUp", '\uE898'), ("Edit", '\uE70F'),
            ("FullScreenMaximize", '\uE740'), ("FullScreenMinimize", '\uE73F'), ("Home", '\uE80F'), ("Info", '\uE946'),
            ("KeyCommand", '\uE756'), ("Keyboard", '\uE765'), ("MoreCircle", '\uE712'), ("Navigation", '\uE700'),
            ("Open", '\uE8A7'), ("PanelLeft", '\uE90C'), ("PhoneDismiss", '\uE7E8'), ("PhoneLock", '\uE72E'),
            ("QuestionCircle", '\uE897'), ("Speaker1", '\uE993'), ("Speaker2", '\uE995'), ("StreamInputOutput", '\uE8AB'),
            ("Wallpaper", '\uE8B9'), ("WeatherMoon", '\uE708'), ("WeatherSunny", '\uE706'),
        };

        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
            nameof(Symbol), typeof(SymbolRegular), typeof(SymbolIcon),
            new PropertyMetadata(SymbolRegular.Empty, (d, e) => ((SymbolIcon)d).ShowGlyph()));

        public SymbolIcon()
        {
            Template = _template ??= Templates.Parse<ControlTemplate>(
                """
                <ControlTemplate NS TargetType="ui:SymbolIcon">
                  <Border Background="Transparent" Padding="{TemplateBinding Padding}">
                    <TextBlock x:Name="PART_Glyph" HorizontalAlignment="Center" VerticalAlignment="Center" />
                  </Border>
                </ControlTemplate>
                """);
        }

        public SymbolRegular Symbol
        {
            get => (SymbolRegular)GetValue(SymbolProperty);
            set => SetValue(SymbolProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowGlyph();
        }

        private void ShowGlyph()
        {
            if (GetTemplateChild("PART_Glyph") is not TextBlock text)
                return;
            if (Symbol == SymbolRegular.Empty)
            {
                text.Text = "";
                return;
            }
            string name = Symbol.ToString();
            // WPF-UI draws each SymbolRegular value from its own bundled Fluent icon font. This
            // stub picks a Segoe MDL2 Assets glyph by the longest matching name prefix, so every
            // size of an icon gets the same glyph (Add20 and Add32 both match Add). A name with no
            // match shows only its first letter.
            var match = Glyphs.Where(g => name.StartsWith(g.Name, StringComparison.Ordinal)).OrderByDescending(g => g.Name.Length).FirstOrDefault();
            if (match.Name != null)
            {
                text.FontFamily = new FontFamily("Segoe MDL2 Assets");
                text.Text = match.Glyph.ToString();
            }
            else
            {
                text.ClearValue(TextBlock.FontFamilyProperty);
                text.Text = name[..1];
            }
        }
    }
}
