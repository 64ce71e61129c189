// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Card, CardExpander, InfoBar, VirtualizingItemsControl, NavigationStore.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Mvvm.Contracts;

namespace Wpf.Ui.Controls
{
    /// <summary>A bordered panel on the card background.</summary>
    public class Card : ContentControl
    {
        private static ControlTemplate? _template;

        public Card()
        {
            Padding = new Thickness(12);
            Template = _template ??= Templates.Parse<ControlTemplate>(
                """
                <ControlTemplate NS TargetType="ui:Card">
                  <Border Background="{DynamicResource CardBackground}" BorderBrush="{DynamicResource CardBorderBrush}"
                          BorderThickness="1" CornerRadius="4" Padding="{TemplateBinding Padding}">
                    <ContentPresenter />
                  </Border>
                </ControlTemplate>
                """);
        }
    }

    /// <summary>An expandable card (stock expander look).</summary>
    public class CardExpander : Expander
    {
    }

    /// <summary>An inline message with a title; the close button (if <see cref="IsClosable"/>) sets <see cref="IsOpen"/> to false.</summary>
    public class InfoBar : Control
    {
        private static ControlTemplate? _template;

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(InfoBar), new PropertyMetadata(""));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(string), typeof(InfoBar), new PropertyMetadata(""));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(InfoBar), new PropertyMetadata(false));

        public static readonly DependencyProperty IsClosableProperty = DependencyProperty.Register(
            nameof(IsClosable), typeof(bool), typeof(InfoBar), new PropertyMetadata(true));

        public InfoBar()
        {
            // WPF-UI's InfoBar also colours itself by a Severity setting, which this stub lacks.
            // Every bar here looks the same, with the card background and primary text colour.
            Template = _template ??= Templates.Parse<ControlTemplate>(
                """
                <ControlTemplate NS TargetType="ui:InfoBar">
                  <ControlTemplate.Resources>
                    <BooleanToVisibilityConverter x:Key="Visible" />
                  </ControlTemplate.Resources>
                  <Border Visibility="{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource Visible}}"
                          Background="{DynamicResource CardBackground}" BorderBrush="{DynamicResource CardBorderBrush}"
                          BorderThickness="1" CornerRadius="4" Padding="12,8">
                    <DockPanel>
                      <Button x:Name="PART_Close" DockPanel.Dock="Right" VerticalAlignment="Top" Width="28" Height="28"
                              Background="Transparent" BorderThickness="0" FontFamily="Segoe MDL2 Assets" FontSize="10" Content="&#xE8BB;"
                              Visibility="{Binding IsClosable, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource Visible}}" />
                      <StackPanel>
                        <TextBlock FontWeight="SemiBold" Text="{TemplateBinding Title}" TextWrapping="Wrap" Foreground="{DynamicResource TextFillColorPrimaryBrush}" />
                        <TextBlock Margin="0,4,0,0" Text="{TemplateBinding Message}" TextWrapping="Wrap" Foreground="{DynamicResource TextFillColorPrimaryBrush}" />
                      </StackPanel>
                    </DockPanel>
                  </Border>
                </ControlTemplate>
                """);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool IsClosable
        {
            get => (bool)GetValue(IsClosableProperty);
            set => SetValue(IsClosableProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Close") is System.Windows.Controls.Button close)
                close.Click += (_, _) => IsOpen = false;
        }
    }

    /// <summary>An items control that virtualizes its items and scrolls them.</summary>
    public class VirtualizingItemsControl : ItemsControl
    {
        private static ControlTemplate? _template;

        public VirtualizingItemsControl()
        {
            VirtualizingPanel.SetIsVirtualizing(this, true);
            VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
            Template = _template ??= Templates.Parse<ControlTemplate>(
                """
                <ControlTemplate NS TargetType="ui:VirtualizingItemsControl">
                  <ScrollViewer CanContentScroll="True" Focusable="False" HorizontalScrollBarVisibility="Disabled" VerticalScrollBarVisibility="Auto">
                    <ItemsPresenter />
                  </ScrollViewer>
                </ControlTemplate>
                """);
        }
    }
}
