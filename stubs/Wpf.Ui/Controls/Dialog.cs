// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: Dialog, the message box drawn over a window's content.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls.Interfaces;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// Covers its window (place it last in the root grid, spanning all rows) and shows a title, a message and two buttons.
    /// <see cref="ShowAndWaitAsync"/> completes with the pressed button; the caller hides the dialog with <see cref="Hide"/>.
    /// </summary>
    [TemplatePart(Name = "PART_ButtonLeft", Type = typeof(System.Windows.Controls.Button))]
    [TemplatePart(Name = "PART_ButtonRight", Type = typeof(System.Windows.Controls.Button))]
    public class Dialog : ContentControl, IDialogControl
    {
        private static ControlTemplate? _template;

        private TaskCompletionSource<IDialogControl.ButtonPressed>? _pending;

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Dialog), new PropertyMetadata(""));

        public static readonly DependencyProperty ButtonLeftNameProperty = DependencyProperty.Register(
            nameof(ButtonLeftName), typeof(string), typeof(Dialog), new PropertyMetadata("OK"));

        public static readonly DependencyProperty ButtonRightNameProperty = DependencyProperty.Register(
            nameof(ButtonRightName), typeof(string), typeof(Dialog), new PropertyMetadata("Close"));

        public static readonly DependencyProperty ButtonLeftVisibilityProperty = DependencyProperty.Register(
            nameof(ButtonLeftVisibility), typeof(Visibility), typeof(Dialog), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty DialogWidthProperty = DependencyProperty.Register(
            nameof(DialogWidth), typeof(double), typeof(Dialog), new PropertyMetadata(420d));

        public static readonly DependencyProperty DialogHeightProperty = DependencyProperty.Register(
            nameof(DialogHeight), typeof(double), typeof(Dialog), new PropertyMetadata(200d));

        public Dialog()
        {
            Visibility = Visibility.Collapsed;
            // The message is shown only as the text of a TextBlock bound to Content, so a
            // non-string Content appears as its string conversion rather than being presented as
            // an element, as WPF-UI's Dialog would.
            Template = _template ??= Templates.Parse<ControlTemplate>(
                """
                <ControlTemplate NS TargetType="ui:Dialog">
                  <Grid Background="{DynamicResource SmokeFillColorDefaultBrush}">
                    <Border Width="{TemplateBinding DialogWidth}" Height="{TemplateBinding DialogHeight}"
                            MaxWidth="{Binding ActualWidth, RelativeSource={RelativeSource TemplatedParent}}"
                            MaxHeight="{Binding ActualHeight, RelativeSource={RelativeSource TemplatedParent}}"
                            HorizontalAlignment="Center" VerticalAlignment="Center" CornerRadius="8" BorderThickness="1"
                            Background="{DynamicResource ApplicationBackgroundBrush}" BorderBrush="{DynamicResource CardBorderBrush}"
                            TextElement.Foreground="{DynamicResource TextFillColorPrimaryBrush}">
                      <DockPanel Margin="20,16">
                        <TextBlock DockPanel.Dock="Top" FontSize="18" FontWeight="SemiBold" TextWrapping="Wrap" Text="{TemplateBinding Title}" />
                        <StackPanel DockPanel.Dock="Bottom" Margin="0,12,0,0" HorizontalAlignment="Right" Orientation="Horizontal">
                          <ui:Button x:Name="PART_ButtonLeft" MinWidth="90" Margin="0,0,8,0" Appearance="Primary"
                                     Content="{TemplateBinding ButtonLeftName}" Visibility="{TemplateBinding ButtonLeftVisibility}" />
                          <ui:Button x:Name="PART_ButtonRight" MinWidth="90" Content="{TemplateBinding ButtonRightName}" />
                        </StackPanel>
                        <ScrollViewer Margin="0,8,0,0" VerticalScrollBarVisibility="Auto">
                          <TextBlock Text="{Binding Content, RelativeSource={RelativeSource TemplatedParent}}" TextWrapping="Wrap" />
                        </ScrollViewer>
                      </DockPanel>
                    </Border>
                  </Grid>
                </ControlTemplate>
                """);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string ButtonLeftName
        {
            get => (string)GetValue(ButtonLeftNameProperty);
            set => SetValue(ButtonLeftNameProperty, value);
        }

        public string ButtonRightName
        {
            get => (string)GetValue(ButtonRightNameProperty);
            set => SetValue(ButtonRightNameProperty, value);
        }

        public Visibility ButtonLeftVisibility
        {
            get => (Visibility)GetValue(ButtonLeftVisibilityProperty);
            set => SetValue(ButtonLeftVisibilityProperty, value);
        }

        public double DialogWidth
        {
            get => (double)GetValue(DialogWidthProperty);
            set => SetValue(DialogWidthProperty, value);
        }

        public double DialogHeight
        {
            get => (double)GetValue(DialogHeightProperty);
            set => SetValue(DialogHeightProperty, value);
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>Shows <paramref name="title"/> and <paramref name="message"/> and waits for the left or right button.</summary>
        public Task<IDialogControl.ButtonPressed> ShowAndWaitAsync(string title, string message)
        {
            // A dialog still waiting from an earlier call is answered with None before it is reused.
            _pending?.TrySetResult(IDialogControl.ButtonPressed.None);
            var pending = new TaskCompletionSource<IDialogControl.ButtonPressed>();
            _pending = pending;
            Title = title;
            Content = message;
            Visibility = Visibility.Visible;
            return pending.Task;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_ButtonLeft") is System.Windows.Controls.Button left)
                left.Click += (_, _) => Press(IDialogControl.ButtonPressed.Left);
            if (GetTemplateChild("PART_ButtonRight") is System.Windows.Controls.Button right)
                right.Click += (_, _) => Press(IDialogControl.ButtonPressed.Right);
        }

        private void Press(IDialogControl.ButtonPressed button)
        {
            var pending = _pending;
            _pending = null;
            pending?.TrySetResult(button);
        }
    }
}
