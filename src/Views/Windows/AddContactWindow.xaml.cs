/*
 * Imports contacts into the devices selected on the device page, either from a text file of
 * name,phone lines or from a randomly generated list. The view model holds the mode (IsLocal true
 * means file mode), count, total number length, prefix and a preview number. Two TextChanged
 * handlers keep the preview in step with the prefix and length boxes, and PreviewTextInput
 * handlers keep those boxes numeric. Modify_Click builds the list and sends it with a version
 * string. clearBooks_Click first asks for confirmation through a dialog borrowed from the main
 * window's dialog service. The window registers with PublicVar on construction and unregisters on
 * closing.
 */
using ValdeTec.Helpers;
using ValdeTec.Model;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls.Interfaces;

namespace ValdeTec.Views.Windows
{
    public partial class AddContactWindow : Wpf.Ui.Controls.UiWindow
    {
        /// <summary>
        /// Contacts parsed from the last picked file; null until a file is read and replaced by a
        /// new list on each read.
        /// </summary>
        List<BooksModel> BooksModels;
        /// <summary>
        /// Assigned only in SetDialog, so it stays null until clearBooks_Click first runs.
        /// </summary>
        public Wpf.Ui.Controls.Interfaces.IDialogControl _dialogControl;
        public AddContactViewModel ViewModel { get; }
        /// <summary>
        /// Cancelled on closing to end a pending confirmation wait; clearBooks_Click swaps in a new
        /// source before each wait, so closing cancels the most recent one.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        public AddContactWindow()
        {
            // The header template's {devicesCount} placeholder is filled with the number of
            // selected devices. The view model starts in file mode with an 11-digit length, a
            // count of 1 and a fixed preview number.
            ViewModel = new AddContactViewModel()
            {
                WindowTitle = MultiLanguageForXAML.LanService.Get("system.addContact.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}"),
                DefaultNumber = "13900000000",
                NumberLenght = 11,
                Count = 1,
                IsLocal = true
            };
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "AddContact";
            }
            InitializeComponent();
            DataContext = this;
            this.Title = ViewModel.WindowTitle;
            PublicVar.SetAddContactWindow(this);
            // Cancelling first makes a pending confirmation wait throw, and clearing the PublicVar
            // reference stops other code from reaching a closed window.
            this.Closing += (sender, e) =>
            {
                _cancellationTokenSource.Cancel();
                Owner?.Activate();
                PublicVar.SetAddContactWindow(null);
            };
            this.Loaded += (sender, e) =>
            {
            };
        }
        /// <summary>
        /// Rebuilds the title from the current selection count. Unlike CheckTitle, it also applies
        /// the fallback and updates the window's Title.
        /// </summary>
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.addContact.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "AddContact";
            }
            this.Title = ViewModel.WindowTitle;
        }
        /// <summary>
        /// Updates only the view model title; the window Title and the empty-text fallback are left
        /// untouched.
        /// </summary>
        public void CheckTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.addContact.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
        }

        /// <summary>
        /// Handles a change of the total length. Values below 6 or above 20 are ignored. The random
        /// part is the length minus the prefix length, never below 0. It is regenerated only when
        /// that size differs from the current preview's length. Example: length 11 with prefix
        /// "186" needs 8 digits. If the preview already has 8 characters it is kept; otherwise 8
        /// new random digits replace it.
        /// </summary>
        private void TextBox_TextChanged2(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse((sender as TextBox).Text, out var val))
            {
                if (val < 6)
                    return;
                if (val > 20)
                    return;
                int randomLength = val;
                if (!string.IsNullOrWhiteSpace(ViewModel.NumberPix))
                {
                    randomLength = Math.Max(0, val - ViewModel.NumberPix.Length);
                }
                if (randomLength != ViewModel.DefaultNumber.Length)
                {
                    ViewModel.DefaultNumber = GenerateRandomDigits(randomLength);
                }
            }
        }

        /// <summary>
        /// Handles a change of the prefix. Text that is not numeric or parses to 0 resets the
        /// preview to the fixed 11-digit number and clears the prefix. That number gets random
        /// digits appended when the length exceeds 11. Text too large for int also fails TryParse
        /// and takes this reset path.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (int.TryParse(textbox.Text, out var val))
            {
                if (val == 0)
                {
                    ViewModel.DefaultNumber = "13900000000";
                    if (ViewModel.NumberLenght > 11)
                    {
                        string randomDigits = GenerateRandomDigits(ViewModel.NumberLenght - 11);
                        ViewModel.DefaultNumber = ViewModel.DefaultNumber + randomDigits;
                    }
                    ViewModel.NumberPix = "";
                    return;
                }

                // Example: length 11 and prefix "186" leave 8 random digits for the preview, and
                // NumberPix becomes "186". The count uses the typed text, while NumberPix stores
                // the parsed value.
                var randomLength = Math.Max(0, ViewModel.NumberLenght - textbox.Text.Length);
                ViewModel.DefaultNumber = GenerateRandomDigits(randomLength);
                ViewModel.NumberPix = val.ToString();
            }
            else
            {
                ViewModel.DefaultNumber = "13900000000";
                if (ViewModel.NumberLenght > 11)
                {
                    string randomDigits = GenerateRandomDigits(ViewModel.NumberLenght - 11);
                    ViewModel.DefaultNumber = ViewModel.DefaultNumber + randomDigits;
                }
                ViewModel.NumberPix = "";
            }
        }
        /// <summary>
        /// Rejects non-digit input, and rejects digits that would make the value exceed 20. The
        /// candidate text is the current text with the selection removed and the new characters
        /// appended at the end. Example: "2" followed by typing "5" gives 25 and is blocked. Values
        /// below 6 pass here and are ignored later by TextBox_TextChanged2.
        /// </summary>
        private void NumericOnlyTextBox_PreviewTextInput2(object sender, TextCompositionEventArgs e)
        {
            var textbox = sender as TextBox;

            string inputText = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength) + e.Text;

            if (!Regex.IsMatch(e.Text, "^[0-9]+$"))
            {
                e.Handled = true;
            }
            else if (int.TryParse(inputText, out int value))
            {
                if (value > 20)
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Rejects any input containing a non-digit; neither length nor value is limited here.
        /// </summary>
        private void NumericOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Returns length characters, each from '0' to '9'. Length 0 gives an empty string, and a
        /// negative length throws at the array allocation; the callers keep it at 0 or above.
        /// </summary>
        public static string GenerateRandomDigits(int length)
        {
            Random random = new Random();
            char[] digits = new char[length];

            for (int i = 0; i < length; i++)
            {
                digits[i] = (char)('0' + random.Next(0, 10));
            }

            return new string(digits);
        }

        private async void Modify_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole operation and re-enabled in finally, so a second click cannot
            // start another import meanwhile. The early return on a generation error also passes
            // through finally.
            subButton.IsEnabled = false;
            try
            {
                if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
                {
                    // The version is "3.0" unless the radio button reports false, in which case it
                    // is "2.1"; a null IsChecked keeps "3.0".
                    string ver = "3.0";

                    if (is30RBtn.IsChecked != null)
                    {
                        if ((bool)(!is30RBtn.IsChecked))
                        {
                            ver = "2.1";
                        }
                    }
                    // In random mode a fresh list is sent instead of any contacts loaded from a
                    // file. An empty prefix becomes "18". In file mode the list from the last file
                    // pick is sent, which is null if no file was read.
                    var books = BooksModels;
                    if (!ViewModel.IsLocal)
                    {
                        var pix = "";
                        if (string.IsNullOrEmpty(ViewModel.NumberPix))
                        {
                            pix = "18";
                        }
                        else
                        {
                            pix = ViewModel.NumberPix;
                        }
                        // GenerateData throws when Count is 0 or less, or when the prefix is
                        // longer than the length. The message is shown and nothing is imported.
                        try
                        {
                            books = GenerateData(ViewModel.Count, pix, ViewModel.NumberLenght);
                        }
                        catch (ArgumentException ex)
                        {
                            PublicVar.ShowMeg(ex.Message);
                            return;
                        }
                    }
                    // Device ids are turned into a list with ArrayHelper.ToLMyist and sent
                    // together with the contacts and version; on failure the service's message is
                    // shown.
                    var res = await UIMasterControl.Instance.importBooks(ArrayHelper.ToLMyist<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), books, ver);
                    if (res.Code == UIResponseCode.Success)
                    {
                        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.addContact.success"));
                    }
                    else
                    {
                        PublicVar.ShowMeg(res.Message);
                    }
                }
                else
                {
                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                }
            }
            finally
            {
                subButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// Random mode needs no file, so saving is always enabled, and only the height follows the
        /// content. The null check skips this while subButton is not yet assigned.
        /// </summary>
        private void RandonChecked_Click(object sender, RoutedEventArgs e)
        {
            if (subButton != null)
            {
                subButton.IsEnabled = true;
                this.SizeToContent = SizeToContent.Height;
            }
        }
        /// <summary>
        /// File mode enables saving only once a file path has been picked.
        /// </summary>
        private void LocalChecked_Click(object sender, RoutedEventArgs e)
        {
            this.SizeToContent = SizeToContent.WidthAndHeight;
            if (!string.IsNullOrEmpty(ViewModel.FileDicText))
            {
                subButton.IsEnabled = true;
            }
            else
            {
                subButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// If the picker returns nothing, the previous path is kept and, when it is set, that file
        /// is read again and the list rebuilt from it.
        /// </summary>
        private void OpenPath_Click(object sender, RoutedEventArgs e)
        {
            string filter = "Text Files (*.txt)|*.txt|Log Files (*.log)|*.log";
            var paths = UIWindow.Instance.selectFileSend(filter, MultiLanguageForXAML.LanService.Get("system.addContact"), false, 1);
            if (paths != null && paths.Count > 0)
            {
                ViewModel.FileDicText = paths.FirstOrDefault().FileName;
            }
            if (!string.IsNullOrEmpty(ViewModel.FileDicText))
            {
                BooksModels = new List<BooksModel>();
                // Lines are split on CRLF or LF. Only lines with exactly one comma become
                // contacts, which means a name containing a comma causes that line to be skipped
                // silently.
                var data = File.ReadAllText(ViewModel.FileDicText).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                foreach (var item in data)
                {
                    var name = item.Split(",");
                    if (name.Length == 2)
                    {
                        BooksModels.Add(new BooksModel()
                        {
                            name = name[0],
                            phone = name[1],
                        });
                    }
                }
                // Counts only lines that parsed into a contact, not the total lines read.
                ViewModel.FileDicTextCount = BooksModels.Count;
                subButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Points the main window's dialog service at this window's RootDialog and takes its
        /// control, so the confirmation appears inside this window. Button labels come from the
        /// main window's view model; the left button confirms and the right one cancels.
        /// </summary>
        public void SetDialog()
        {
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
            _dialogControl.ButtonLeftName = PublicVar.ThisWin.ViewModel.Confirm;
            _dialogControl.ButtonRightName = PublicVar.ThisWin.ViewModel.Cancel;
        }

        private async void clearBooks_Click(object sender, RoutedEventArgs e)
        {
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            try
            {
                SetDialog();
                // A fresh source per wait keeps an earlier cancellation from cancelling this one
                // at once. Closing the window cancels it, WaitAsync then throws, and the catch
                // below receives that.
                _cancellationTokenSource = new CancellationTokenSource();
                var result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("system.addContact.clear"), MultiLanguageForXAML.LanService.Get("system.addContact.cleartip")).WaitAsync(_cancellationTokenSource.Token);
                _dialogControl.Hide();
                if (result == IDialogControl.ButtonPressed.Left)
                {
                    // The selection is checked again because it can change while the dialog is
                    // open.
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
                    {
                        var res = await UIMasterControl.Instance.clearImportBooks(ArrayHelper.ToLMyist<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds));
                        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.addContact.clearsuccess"));
                    }
                }
            }
            catch (System.Exception error)
            {

            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Shared by the static generators below; GenerateRandomDigits creates its own instance on
        /// each call instead.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Checks run in order: count, then prefix against length, then length. Each phone is the
        /// prefix followed by random digits filling the rest. Example: count 2, prefix "18", length
        /// 11 gives two contacts with 9 random digits each. Names and phones are drawn
        /// independently, so repeats are possible.
        /// </summary>
        public static List<BooksModel> GenerateData(
                    int count = 1,
                    string phonePrefix = "",
                    int phoneLength = 11)
        {
            if (count <= 0)
                throw new ArgumentException("生成数量必须大于0");

            if (phonePrefix.Length > phoneLength)
                throw new ArgumentException("前缀长度不能超过手机号总长度");

            if (phoneLength <= 0)
                throw new ArgumentException("手机号长度必须大于0");

            return Enumerable.Range(0, count)
                .Select(_ => new BooksModel
                {
                    name = GenerateRandomName(),
                    phone = GenerateRandomPhone(phonePrefix, phoneLength)
                })
                .ToList();
        }

        /// <summary>
        /// Uses the Chinese name sets when PublicVar.Setting.currentCulture contains "China": an
        /// entry from _firstNamesCn followed by one from _lastNamesCn. Otherwise it joins a first
        /// name, a space, a last name, and a random lowercase letter appended to the last name.
        /// Example: "Mary", "Smith" and 'k' give "Mary Smithk".
        /// </summary>
        private static string GenerateRandomName()
        {
            if (PublicVar.Setting.currentCulture.Contains("China"))
            {
                return _firstNamesCn[_random.Next(_firstNamesCn.Length)]
                     + _lastNamesCn[_random.Next(_lastNamesCn.Length)];
            }
            else
            {
                char randomChar = (char)_random.Next(97, 97 + 26); // 随机小写字母

                return _firstNames[_random.Next(_firstNames.Length)]
                       + " "
                       + _lastNames[_random.Next(_lastNames.Length)]
                       + randomChar;
            }
        }

        private static string GenerateRandomPhone(string prefix, int totalLength)
        {
            // Not negative when called from GenerateData, which rejects a prefix longer than the
            // length; equal lengths give just the prefix.
            int randomLength = totalLength - prefix.Length;
            string suffix = string.Join("",
                Enumerable.Range(0, randomLength)
                         .Select(_ => _random.Next(0, 10)));

            return prefix + suffix;
        }

        // 中文名字数据集
        private static readonly string[] _firstNamesCn =
{
        "张","李","王","赵","刘","陈","杨","黄","周","吴","徐","孙","胡","高","林","何",
        "郭","马","罗","宋","邓","冯","程","丁","曹","廖","龚","蒋","沈","田","杜","秦",
        "蒋","章","常","范","彭","阎","姜","邱","蔡","贾","邓","孔","范","余","潘","吕",
        "魏","唐","沈","何","孟","朱","许","蒋","谢","钱","庄","汪","雷","甘","霍","贺",
        "熊","林","雷","刘","唐","邱","谢","杜","卢","温","涂","蓝","阮","段","史","鲁",
        "齐","邓","任","阮","袁","薛","祁","宋","韩","蒋","王","杨","曹","华","曾","徐",
        "黎","费","葛","袁","邹","吕","侯","韩","姚","薛","林","方","钱","袁","沈","贾",
        "倪","林","曾","潘","陈","郑","焦","金","邓","朱","罗","郑","田","赵","魏","袁"
    };

        /// <summary>
        /// Picked uniformly by GenerateRandomName, so an entry listed twice is chosen twice as
        /// often.
        /// </summary>
        private static readonly string[] _lastNamesCn =
        {
        "伟","芳","娜","敏","静","娟","磊","强","洋","鹏","超","刚","明","丽","丽娜","国强","志强","玉梅","文杰","亚飞",
        "婷婷","玉兰","志远","淑芳","建华","家豪","文博","建国","琳","云","思佳","瑞雪","小婷","小雪","浩然","子轩",
        "浩宇","雨欣","小红","子琪","雨婷","美琳","思慧","晨曦","乐天","晨曦","欣怡","凯文","子墨","俊杰","悦","瑞婷",
        "舒婷","文丽","高怡","晓敏","英杰","若菲","梓晴","安琪","志诚","怡然","泽宇","子明","思涵","志涛","佳琪","子瑶",
        "家俊","俊杰","凌云","子健","泽林","华宇","明杰","可欣","美琪","雪莉","俊男","丽娟","云飞","宇翔","雅丽",
        "思涵","子铭","浩宇","俊峰","金浩","艳芳","思嘉","思芸","清怡","雅婷","盈盈","雪峰","子宇","博文","琳琳",
        "婧怡","志颖","梓豪","小博","睿琪","晨曦","宏杰","瑞雪","子墨","凯琳","子轩","文婷","梦婷","美芳","德明",
        "彭浩","晟文","鸿宇","婧琪","晨曦","瑞婷","宏涛","琳子","月月","静怡","晓宇","美雪","启航","思怡","泽霖",
        "文泽","泽宇","家瑞","婷婷","雪雪","晓莹","子晴","子萱","小娜","凌宇","晴天","江晓","彭曦","晓云","舒畅",
        "泽佳","昊然","宇宸","欣怡","晓萌","宝琳","泽莹","玉琦","思韵","文杰","雨雪","晨宇","浩天","萌萌","文婷",
        "浩然","明媚","紫萱","夏怡","云舒","晴悦","子霖","国辉","睿彤","思竹","家俊","明浩"
    };

        // 西方名字数据集
        private static readonly string[] _firstNames =
        {
        "James","Mary","John","Patricia","Robert","Jennifer","Michael","Linda","William","Elizabeth",
        "David","Barbara","Richard","Susan","Joseph","Jessica","Thomas","Sarah","Charles","Karen","Christopher","Nancy","Daniel",
        "Lisa","Matthew","Betty","Anthony","Dorothy","Donald","Sandra","Mark","Ashley","Paul","Kimberly","Steven","Donna",
        "Andrew","Emily","Kenneth","Michelle","Joshua","Carol","Kevin","Amanda","Brian","Melissa","George","Deborah","Edward",
        "Stephanie","Jason","Rebecca","Ryan","Laura","Liam","Emma","Noah","Olivia","Oliver","Ava","Elijah","Isabella","Lucas",
        "Sophia","Mason","Charlotte","Logan","Mia","Ethan","Amelia","Jacob","Harper","Levi","Evelyn","Alexander","Abigail",
        "Sebastian","Emily","Jack","Elizabeth","Owen","Mila","Wyatt","Ella","Carter","Avery","Julian","Sofia","Luke","Camila",
        "Grayson","Aria","Isaiah","Scarlett","Jayden","Victoria","Gabriel","Madison","Theodore","Luna","Samuel","Grace"
    };

        /// <summary>
        /// Used only in the non-Chinese branch together with _firstNames; the random letter is
        /// appended right after the chosen entry.
        /// </summary>
        private static readonly string[] _lastNames =
        {
        "Smith","Johnson","Williams","Brown","Jones","Miller","Davis","Garcia","Rodriguez","Wilson",
        "Martinez","Anderson","Taylor","Thomas","Hernandez","Moore","Martin","Jackson","Thompson","White",
        "Lopez","Lee","Gonzalez","Harris","Clark","Lewis","Robinson","Walker","Perez","Hall",
        "Young","Allen","Sanchez","Wright","King","Scott","Green","Baker","Adams","Nelson",
        "Hill","Ramirez","Campbell","Mitchell","Roberts","Carter","Zhang","Wang","Li","Liu",
        "Chen","Yang","Huang","Zhao","Wu","Zhou","Xu","Sun","Ma","Zhu",
        "Hu","Guo","Lin","He","Gao","Lu","Wen","Deng","Cao","Xiao",
        "Sato","Suzuki","Takahashi","Tanaka","Watanabe","Ito","Yamamoto","Nakamura","Kobayashi","Kato",
        "Yoshida","Yamada","Sasaki","Yamaguchi","Müller","Schmidt","Schneider","Fischer","Weber","Meyer",
        "Wagner","Becker","Schulz","Hoffmann","Kowalski","Nowak","Wójcik","Mazur"
    };

    }
}
