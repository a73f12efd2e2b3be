/*
 * Collects image files into a list and converts them with a chosen format, scale, quality and DPI.
 * Paths from dialogs, drag-and-drop or the empty-state control reach AddFile, which builds
 * ImageFormatConversionItem objects on a pool task, preparing dcraw-listed, .livp and oversized
 * images, then adds them to VM.Obc on the UI thread. The convert button queues a whole batch and a
 * row checkbox queues one item; both pass a usage-count check for unregistered users and enqueue
 * on FfmpegTaskManager1. Its success, error and cancel events update each item and the overall
 * bar, and once activeTasks reaches zero SetActiveTasks clears IsConverted and re-enables
 * converting.
 */
using Microsoft.Win32;
using DaltaDor.MvvM.VM.ImageFormatVM;
using DaltaDor.StaticForm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace DaltaDor.MvvM.Views
{
    /// <summary>
    /// ImageConverterView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageConverterView : UserControl
    {
        /// <summary>
        /// Sets the start-up state, fills the option lists and wires every event the view depends
        /// on; VM must exist once InitializeComponent returns, because its Obc collection is
        /// subscribed here.
        /// </summary>
        public ImageConverterView()
        {
            InitializeComponent();
            // Starts in the empty state, with the list frame and the clear-all button hidden and
            // the empty-state control shown; Obc_CollectionChanged switches these whenever the
            // list changes.
            Rec.Visibility = Visibility.Collapsed;
            BtnRemovedFile.Visibility = Visibility.Collapsed;
            emptyUC.Visibility = Visibility.Visible;
            // Selecting the first entry of each list gives both conversion paths a selected item
            // to read, even if the user never opens the combo boxes.
            CmbDCGS.ItemsSource = ImageFormatHelpBase.DCGSArray;
            CmbDCGS.SelectedIndex = 0;

            CmbDPI.ItemsSource = ImageFormatHelpBase.DPIArray;
            CmbDPI.SelectedIndex = 0;
            SetTbxOutPath();

            // Every add, remove or clear on the item list goes through this handler, which
            // switches between the empty state and the list and refreshes the count label.
            VM.Obc.CollectionChanged += Obc_CollectionChanged;

            // The three task-manager events report each queued item's outcome; each one updates
            // the overall bar and may call SetActiveTasks once the active count drops to zero.
            FfmpegTaskManager1.OnCancelTheTaskChanged += FfmpegTaskManager1_OnCancelTheTaskChanged;
            FfmpegTaskManager1.OnErrorChanged += FfmpegTaskManager1_OnErrorChanged;
            FfmpegTaskManager1.OnSuccessChanged += FfmpegTaskManager1_OnSuccessChanged;
            emptyUC.OnOpenFileChanged += EmptyUC_OnOpenFileChanged;
        }

        /// <summary>
        /// Set when the pointer enters either the first exclamation-mark grid or its popup, and
        /// cleared only when it leaves the popup; the delayed close in both MouseLeave handlers
        /// reads it.
        /// </summary>
        private bool _isHoveringOverPopup;

        /// <summary>
        /// Paths from the empty-state control take the same AddFile path as the dialogs and
        /// drag-and-drop; an exception from AddFile, such as an empty array, is swallowed here.
        /// </summary>
        private void EmptyUC_OnOpenFileChanged(string[] obj)
        {
            try
            {
                AddFile(obj);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Set by BtnConversion_Click once a batch is queued; while it is true, SetPrgAll computes
        /// batch progress and CbxConversion_Checked ignores single-item requests. SetActiveTasks
        /// and the task handlers clear it when no task is left.
        /// </summary>
        public bool IsConverted { get; private set; } = false;
        /// <summary>
        /// Does nothing while any task is still active. Otherwise it clamps the counter, clears
        /// IsConverted and re-enables the convert button on the UI thread; only the success handler
        /// passes isShowWindow true, so NormalUserWindow opens just when the last task to finish
        /// succeeded.
        /// </summary>
        private void SetActiveTasks(string outFilePath = null, bool isShowWindow = false)
        {
            if (FfmpegTaskManager1.activeTasks <= 0)
            {
                // A negative count is reset to zero so later checks and SetPrgAll start from zero:
                // for example -1 becomes 0, and 0 stays 0.
                FfmpegTaskManager1.activeTasks = FfmpegTaskManager1.activeTasks < 0 ? 0 : FfmpegTaskManager1.activeTasks;
                IsConverted = false;
                // Dispatcher.Invoke runs the control changes on the view's own thread, whichever
                // thread raised the task event.
                Dispatcher.Invoke(() =>
                {
                    BtnConversion.IsEnabled = true;

                    if (isShowWindow)
                    {
                        // The mask stays up behind the modal window and is removed either by the
                        // OnOpenVIPChanged callback or when ShowDialog returns false or null.
                        MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                        BtnConversion.IsEnabled = true;
                        NormalUserWindow normalUserWindow = new NormalUserWindow(outFilePath);
                        try
                        {
                            // If setting the owner throws, the window is still shown, only without
                            // an owner.
                            normalUserWindow.Owner = MainWindow.Pub_Initialize;
                        }
                        catch { }
                        normalUserWindow.OnCloseVIPChanged += () =>
                        {
                        };

                        normalUserWindow.OnOpenVIPChanged += () =>
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        };
                        if (!normalUserWindow.ShowDialog().GetValueOrDefault())
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Marks the item as finished at full progress with its box unchecked, then records one use
        /// through FreeTimesHelperBase for every successful item, before checking whether this was
        /// the last active task.
        /// </summary>
        private void FfmpegTaskManager1_OnSuccessChanged(ImageFormatConversionItem obj)
        {
            obj.IsIndeterminate = false;
            obj.Progress = 100;
            obj.IsChecked = false;
            obj.ConversionState = SwitchingStateType.转换成功;
            // During a batch the argument is ignored and the bar shows finished items over the
            // batch size; otherwise it jumps straight to 100.
            SetPrgAll(100);

            FreeTimesHelperBase.SetFreeTimesData();
            if (FfmpegTaskManager1.activeTasks <= 0)
            {
                IsConverted = false;
                // Passing this item's output path means the window opened at the end shows the
                // path of the item that finished last.
                SetActiveTasks(obj.OutFilePath, true);
            }
        }
        /// <summary>
        /// Resets the item's progress to 0 and swaps its normal visuals for the error visuals;
        /// unlike success, no window opens when the last task ends in an error.
        /// </summary>
        private void FfmpegTaskManager1_OnErrorChanged(ImageFormatConversionItem obj)
        {
            obj.IsIndeterminate = false;
            obj.IsChecked = false;
            obj.ConversionState = SwitchingStateType.转换失败;
            obj.Progress = 0;
            obj.ErrorVis = Visibility.Visible;
            obj.NormalVis = Visibility.Collapsed;
            // A failed item still counts as finished in the batch formula, so the overall bar
            // advances for errors as well.
            SetPrgAll(100);

            if (FfmpegTaskManager1.activeTasks <= 0)
            {
                IsConverted = false;
                SetActiveTasks();
            }
        }

        /// <summary>
        /// Dropping the token source means a later click in
        /// CbxConversion_PreviewMouseLeftButtonDown finds no Cts to cancel; IsChecked and Progress
        /// are left as they were. CbxConversion_Checked also calls this when queuing an item
        /// throws.
        /// </summary>
        private void FfmpegTaskManager1_OnCancelTheTaskChanged(ImageFormatConversionItem obj)
        {
            obj.IsIndeterminate = false;
            obj.Cts = null;
            obj.ConversionState = SwitchingStateType.停止转换;
            SetPrgAll(100);
            if (FfmpegTaskManager1.activeTasks <= 0)
            {
                IsConverted = false;
                SetActiveTasks();
            }
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke and bases the visibility on the current
        /// count, not on the kind of change, so Add, Remove and Clear are all handled the same way.
        /// </summary>
        private void Obc_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    if (VM.Obc.Count > 0)
                    {
                        emptyUC.Visibility = Visibility.Collapsed;
                        Rec.Visibility = Visibility.Visible;
                        BtnRemovedFile.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        emptyUC.Visibility = Visibility.Visible;
                        Rec.Visibility = Visibility.Collapsed;
                        BtnRemovedFile.Visibility = Visibility.Collapsed;
                    }

                    // The label shows the count followed by a fixed suffix; for example, three
                    // items give "3个".
                    RunObcCount.Text = VM.Obc.Count.ToString() + "个";
                });
            }
            catch
            {

            }

        }

        /// <summary>
        /// Shows the output folder stored in AssemblyInfoHelpBase.SaveFilePath; called at start-up
        /// and again after BtnSelePath_Click stores a new folder.
        /// </summary>
        private void SetTbxOutPath()
        {
            TbxOutPath.Text = AssemblyInfoHelpBase.SaveFilePath;
        }

        private void listview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustColumnWidths();
        }
        /// <summary>
        /// Sums the actual widths of the other visible columns and gives the title column the rest.
        /// For example, columns of 100, 80 and 120 in a 700-wide list leave 400 for the title; in a
        /// 350-wide list the remainder is 50, so the 125 floor applies.
        /// </summary>
        private void AdjustColumnWidths()
        {
            double totalWidth = 0;

            // 计算除了文件标题列之外的总宽度
            foreach (GridViewColumn column in ((GridView)listview.View).Columns)
            {
                // Columns whose Width is zero, negative or NaN (auto-size) fail the > 0 test and
                // are left out of the sum.
                if (column != TitleColumn && column.Width > 0)
                {
                    totalWidth += column.ActualWidth;
                }
            }

            // 调整文件标题列的宽度以填充剩余空间
            double remainingWidth = listview.ActualWidth - totalWidth;
            TitleColumn.Width = Math.Max(remainingWidth, 125); // 确保最小宽度为125
        }

        /// <summary>
        /// Queues one item when its row box is checked. It is ignored during a batch, finds the
        /// item by the box's Uid, refreshes user data, and for an unregistered user runs the same
        /// usage-count dialogs as the batch path, using AssemblyInfoHelpBase.FreeTimesNumBer as the
        /// count.
        /// </summary>
        private void CbxConversion_Checked(object sender, RoutedEventArgs e)
        {
            ImageFormatConversionItem? item = null;
            try
            {
                if (this.IsConverted)
                {
                    return;
                }

                if (sender is not CheckBox checkBox) return;
                if (string.IsNullOrWhiteSpace(checkBox.Uid))
                {
                    return;
                }

                bool TempIsVIPOpen = false;
                // Uid holds the item's hash string, the same key the row buttons use with
                // GetObcHashCode to find their item in Obc.
                string hashCode = checkBox.Uid;
                item = this.VM.GetObcHashCode(hashCode);

                Dispatcher.Invoke(() =>
                {
                    // Refreshes the user data first so the registration check below reads current
                    // values.
                    AssemblyInfoHelpBase.GetUserVIPAndSetUserData();
                });

                // A null UserConfig, or any isreg other than 1, counts as unregistered and puts up
                // the mask before any dialog opens.
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                }
                TempIsVIPOpen = false;
                if (AssemblyInfoHelpBase.UserConfig == null || AssemblyInfoHelpBase.UserConfig?.isreg != 1)
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    // With three or more uses counted, only the dialog offering the VIP route
                    // opens, and the item is unchecked and never queued; the mask stays up only if
                    // the VIP event fired.
                    if (AssemblyInfoHelpBase.FreeTimesNumBer >= 3)
                    {

                        if (!IsConverted)
                        {
                            var isVIPCheck = false;
                            Dispatcher.Invoke(() =>
                            {
                                NoVIPWindow noVIPWindow = new NoVIPWindow("再想想");
                                try
                                {
                                    noVIPWindow.Owner = MainWindow.Pub_Initialize;
                                }
                                catch { }
                                noVIPWindow.VIPChangeEven += () =>
                                {
                                    isVIPCheck = true;
                                };
                                noVIPWindow.ShowDialog();

                            });
                            if (!isVIPCheck)
                            {
                                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                            }
                        }

                        // Last is set before IsChecked so that CbxConversion_Unchecked, which
                        // re-checks an item only while its Last is null, leaves this box
                        // unchecked.
                        item.Last = false;
                        item.IsChecked = false;
                        return;
                    }
                    else
                    {
                        // Below three uses, the dialog also offers to continue: the VIP choice
                        // unchecks the item and stops, continue counts one use and proceeds, and
                        // closing the dialog any other way unchecks the item and removes the mask.
                        var isVIP = false;
                        if (!IsConverted)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                NoVIPWindow noVIPWindow1 = new NoVIPWindow("继续试用");
                                try
                                {
                                    noVIPWindow1.Owner = MainWindow.Pub_Initialize;
                                }
                                catch { }
                                noVIPWindow1.ContinueChangeEven += () =>
                                {
                                    TempIsVIPOpen = true;
                                };
                                noVIPWindow1.VIPChangeEven += () =>
                                {
                                    isVIP = true;

                                };
                                noVIPWindow1.ShowDialog();

                            });
                            if (isVIP)
                            {
                                item.Last = false;
                                item.IsChecked = false;
                                return;
                            }

                            if (TempIsVIPOpen)
                            {
                                // Each accepted use adds one, so with the counter at 2 a continue
                                // makes it 3, and the next checked box goes to the exhausted
                                // branch above.
                                AssemblyInfoHelpBase.FreeTimesNumBer++;
                                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                            }
                            else
                            {
                                item.Last = false;
                                item.IsChecked = false;
                                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                                return;
                            }
                        }
                        else
                        {
                            // Here a use is counted and the item proceeds without any dialog.
                            AssemblyInfoHelpBase.FreeTimesNumBer++;
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);


                            TempIsVIPOpen = true;
                        }
                    }
                }
                else
                {
                    // Registered users skip every dialog and the counter.
                    TempIsVIPOpen = true;
                }
                if (TempIsVIPOpen)
                {
                    // Slider values are rounded half away from zero, as in the batch path: 49.5
                    // becomes 50 and 50.4 becomes 50.
                    int scalePercent = (int)Math.Round(slider1.Value, MidpointRounding.AwayFromZero);
                    int quality = (int)Math.Round(slider2.Value, MidpointRounding.AwayFromZero);
                    OutputImageFormatHelpBase outputImageFormat = new OutputImageFormatHelpBase(CmbDCGS.SelectedItem as GlobalComboBox, scalePercent, quality, CmbDPI.SelectedItem as GlobalComboBox);
                    item.OutputFormat = outputImageFormat;
                    // The convert button stays disabled until SetActiveTasks finds no active task.
                    BtnConversion.IsEnabled = false;
                    // A new token source per enqueue lets CbxConversion_PreviewMouseLeftButtonDown
                    // cancel just this item.
                    item.Cts = new CancellationTokenSource();
                    FfmpegTaskManager1.Enqueue(item);
                }
            }
            catch (Exception eee)
            {
                // Any failure while queuing the item is handled as a cancellation of that item;
                // when the lookup failed there is no item to reset.
                if (item != null)
                {
                    FfmpegTaskManager1_OnCancelTheTaskChanged(item);
                }
            }
        }
        /// <summary>
        /// Runs before the click changes the box. If the item is already checked the click is a
        /// cancel request and fires its token, if any; otherwise it clears IsConverted so the
        /// Checked handler is not blocked by the batch flag. Both actions run on a pool task.
        /// </summary>
        private void CbxConversion_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (string.IsNullOrWhiteSpace(checkBox.Uid))
                {
                    return;
                }
                string hashCode = checkBox.Uid;
                ImageFormatConversionItem hashCodeItem = this.VM.GetObcHashCode(hashCode);

                Task.Factory.StartNew(() =>
                {
                    if (hashCodeItem.IsChecked.GetValueOrDefault())
                    {
                        hashCodeItem.Cts?.Cancel();
                    }
                    else
                    {
                        this.IsConverted = false;
                    }
                });
            }
        }

        /// <summary>
        /// Last keeps the value this handler saw last. Trace: with Last null an uncheck sets the
        /// box back to checked and stores false in Last, because isCheck was read before the reset;
        /// a later uncheck finds Last not null and stays unchecked.
        /// </summary>
        private void CbxConversion_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (string.IsNullOrWhiteSpace(checkBox.Uid))
                {
                    return;
                }
                var isCheck = checkBox.IsChecked;
                string hashCode = checkBox.Uid;
                ImageFormatConversionItem hashCodeItem = this.VM.GetObcHashCode(hashCode);
                if (isCheck == false && hashCodeItem.Last == null)
                {
                    hashCodeItem.IsChecked = true;
                }
                hashCodeItem.Last = isCheck;
            }
        }

        /// <summary>
        /// Opens the folder of the item's output path; a missing sender, an empty Uid or an unknown
        /// hash returns quietly, and any exception from opening the folder is swallowed.
        /// </summary>
        private void BtnOpenFileItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button == null) return;
                if (string.IsNullOrWhiteSpace(button.Uid))
                {
                    return;
                }

                string hashCode = button.Uid;
                ImageFormatConversionItem? item = this.VM.GetObcHashCode(hashCode);
                if (item == null)
                {
                    return;
                }

                FileHelpBase.OpenFolderProcessStart(item.OutFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes one row after confirmation. A row in the 开始转换 state is refused, and the item
        /// leaves Obc only when the dialog returns true, which in turn runs Obc_CollectionChanged.
        /// </summary>
        private void BtnRemoved_Click(object sender, RoutedEventArgs e)
        {
            {
                Button button = sender as Button;
                if (button == null) return;
                if (string.IsNullOrWhiteSpace(button.Uid))
                {
                    return;
                }

                string hashCode = button.Uid;
                ImageFormatConversionItem? item = this.VM.GetObcHashCode(hashCode);
                if (item.ConversionState == SwitchingStateType.开始转换)
                {
                    return;
                }
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

                RemovedFileWindow removedFileWindow = new RemovedFileWindow(item.FilePath);
                try
                {
                    removedFileWindow.Owner = MainWindow.Pub_Initialize;
                }
                catch { }
                if (removedFileWindow.ShowDialog().GetValueOrDefault())
                {
                    VM.Obc.Remove(item);
                }

                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            }
        }

        #region 转换参数相关
        /// <summary>
        /// Keeps number1 in step with slider1. Isslider1 is raised while writing, so
        /// NumberTextBoxStyleUC_NumberValueChanged returns instead of writing back; Isnumber1 makes
        /// this handler return while that handler moves the slider. For example, 72.5 shows as 73.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (number1 != null)
            {
                if (Isnumber1)
                {
                    return;
                }
                Isslider1 = true;
                try
                {
                    double newValue = e.NewValue;
                    number1.NumberValue = (int)Math.Round(newValue, MidpointRounding.AwayFromZero);
                }
                catch
                { }
                Isslider1 = false;
            }
        }
        /// <summary>
        /// The two guard flags break the loop between slider1 and number1; each is true only while
        /// its own handler writes to the other control.
        /// </summary>
        public bool Isnumber1 { get; private set; } = false;
        public bool Isslider1 { get; private set; } = false;
        /// <summary>
        /// Opens the first help popup and marks the pointer as over it, so the delayed close skips
        /// it while the pointer stays on the icon or popup.
        /// </summary>
        private void GridExclamationMark_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup = true;
            Popupformat.IsOpen = true;
        }

        /// <summary>
        /// Waits 100 ms on a pool thread, then closes the popup on the UI thread only if the flag
        /// is false; the delay gives the pointer time to move from the icon onto the popup.
        /// </summary>
        private void GridExclamationMark_MouseLeave(object sender, MouseEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(100);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isHoveringOverPopup)
                    {
                        Popupformat.IsOpen = false;
                    }
                });
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Entering the popup keeps the flag set, so a close already scheduled by leaving the icon
        /// finds it true and leaves the popup open.
        /// </summary>
        private void Popupformat_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup = true;
        }

        /// <summary>
        /// Clears the flag first, then uses the same 100 ms check, so moving back onto the icon or
        /// popup within that time keeps the popup open.
        /// </summary>
        private void Popupformat_MouseLeave(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup = false;
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(100);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isHoveringOverPopup)
                    {
                        Popupformat.IsOpen = false;
                    }
                });
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
        /// <summary>
        /// Same two-way sync as slider1, for slider2 and number2, with Isslider2 and Isnumber2 as
        /// the guards; slider2 is the value later read as quality.
        /// </summary>
        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (number2 != null)
            {
                if (Isnumber2)
                {
                    return;
                }
                Isslider2 = true;
                try
                {
                    double newValue = e.NewValue;
                    number2.NumberValue = (int)Math.Round(newValue, MidpointRounding.AwayFromZero);
                }
                catch
                { }
                Isslider2 = false;
            }
        }
        /// <summary>
        /// Guard flags for slider2 and number2, used exactly as Isnumber1 and Isslider1.
        /// </summary>
        public bool Isnumber2 { get; private set; } = false;
        public bool Isslider2 { get; private set; } = false;
        /// <summary>
        /// Second help popup, with its own hover flag and the same open-and-delayed-close scheme as
        /// the first, but with a 300 ms delay.
        /// </summary>
        private void GridExclamationMark2_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup2 = true;
            Popupformat2.IsOpen = true;
        }

        /// <summary>
        /// After 300 ms, closes the second popup on the UI thread only if the pointer has not
        /// entered it since.
        /// </summary>
        private void GridExclamationMark2_MouseLeave(object sender, MouseEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(300);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isHoveringOverPopup2)
                    {
                        Popupformat2.IsOpen = false;
                    }
                });
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Entering the second popup keeps it open against any pending delayed close.
        /// </summary>
        private void Popupformat2_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup2 = true;
        }
        /// <summary>
        /// Hover state for the second popup, set on entering its icon or the popup and cleared only
        /// on leaving the popup.
        /// </summary>
        private bool _isHoveringOverPopup2;
        /// <summary>
        /// Clears the hover flag, then closes the second popup after 300 ms unless the pointer has
        /// come back.
        /// </summary>
        private void Popupformat2_MouseLeave(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup2 = false;
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(300);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isHoveringOverPopup2)
                    {
                        Popupformat2.IsOpen = false;
                    }
                });
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Third help popup, following the same pattern with its own flag and a 300 ms delay.
        /// </summary>
        private void GridExclamationMark3_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup3 = true;
            Popupformat3.IsOpen = true;
        }

        /// <summary>
        /// After 300 ms, closes the third popup on the UI thread unless the pointer has entered it.
        /// </summary>
        private void GridExclamationMark3_MouseLeave(object sender, MouseEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(300);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isHoveringOverPopup3)
                    {
                        Popupformat3.IsOpen = false;
                    }
                });
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
        /// <summary>
        /// Hover state for the third popup, set on entering its icon or the popup and cleared only
        /// on leaving the popup.
        /// </summary>
        private bool _isHoveringOverPopup3;
        /// <summary>
        /// Entering the third popup keeps it open against a pending delayed close.
        /// </summary>
        private void Popupformat3_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup3 = true;
        }

        /// <summary>
        /// Clears the flag and schedules the same 300 ms delayed close check.
        /// </summary>
        private void Popupformat3_MouseLeave(object sender, MouseEventArgs e)
        {
            this._isHoveringOverPopup3 = false;
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(300);
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).ContinueWith(_ =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (!_isHoveringOverPopup3)
                    {
                        Popupformat3.IsOpen = false;
                    }
                });
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
        #endregion

        #region 输出路径相关
        /// <summary>
        /// A null result, as when the dialog is cancelled, changes nothing. Otherwise the path must
        /// pass three checks in order: valid path, folder access, then drive. The first failure
        /// shows a warning under the mask and stops; only a path that passes all three is stored
        /// and shown.
        /// </summary>
        private void BtnSelePath_Click(object sender, RoutedEventArgs e)
        {
            var paths = FileHelpBase.OpenFolder("选择音频存放文件夹");
            if (paths != null)
            {
                if (!FileHelpBase.IsValidPath(paths))
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                    warningMessageWindow.ShowDialog();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    return;
                }
                if (!FileHelpBase.CheckFolderAccess(paths))
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                    warningMessageWindow.ShowDialog();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    return;
                }
                if (!FileHelpBase.CheckDriveExists(paths))
                {
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                    warningMessageWindow.ShowDialog();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                    return;
                }
                AssemblyInfoHelpBase.SelectOutPath(paths);
                SetTbxOutPath();
            };
        }
        /// <summary>
        /// Opens whatever folder text is currently in the output-path box.
        /// </summary>
        private void BtnSelectOpenFole_Click(object sender, RoutedEventArgs e)
        {
            FileHelpBase.OpenFolderProcessStart(this.TbxOutPath.Text);
        }
        #endregion

        /// <summary>
        /// Number of items queued by the last batch; SetPrgAll divides by it while IsConverted is
        /// true.
        /// </summary>
        public int IsConvertedArrayCount { get; private set; }
        /// <summary>
        /// Queues a batch from a snapshot of Obc, so later list changes do not alter it. It returns
        /// when the list is empty or any item is in the 开始转换 state, then applies the usage-count
        /// check, builds one output format from the controls and enqueues every item.
        /// </summary>
        private void BtnConversion_Click(object sender, RoutedEventArgs e)
        {
            List<ImageFormatConversionItem> tempObc = this.VM.Obc.ToList();
            try
            {
                if (tempObc == null || tempObc?.Count <= 0)
                {
                    return;
                }
                if (tempObc.Any(w => w.ConversionState == SwitchingStateType.开始转换))
                {
                    return;
                }

                Dispatcher.Invoke(() =>
                {
                    AssemblyInfoHelpBase.GetUserVIPAndSetUserData();
                });
                // Any value other than "-1" sends the batch through the usage check, where the
                // value is parsed as a count; text that does not parse throws and ends in the
                // logging catch below.
                string freetimesdata = FreeTimesHelperBase.GetFreeTimesData();
                if (freetimesdata != "-1")
                {
                    int freetimesnum = 3;
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                    // Three or more used: only the VIP dialog opens and nothing is queued; the
                    // mask stays up only when the VIP event fired.
                    if (int.Parse(freetimesdata) >= 3)
                    {
                        var isVIPCheck = false;
                        Dispatcher.Invoke(() =>
                        {
                            NoVIPWindow noVIPWindow = new NoVIPWindow("再想想");
                            try
                            {
                                noVIPWindow.Owner = MainWindow.Pub_Initialize;
                            }
                            catch { }
                            noVIPWindow.VIPChangeEven += () =>
                            {
                                isVIPCheck = true;
                            };
                            noVIPWindow.ShowDialog();

                        });
                        if (!isVIPCheck)
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        }
                        return;
                    }
                    else
                    {


                        // Below three, the VIP choice stops with the mask still up, continue
                        // counts one use and proceeds, and any other close removes the mask and
                        // stops.
                        var isVIP = false;
                        var TempIsVIPOpen = false;
                        Dispatcher.Invoke(() =>
                        {
                            NoVIPWindow noVIPWindow1 = new NoVIPWindow("继续试用");
                            try
                            {
                                noVIPWindow1.Owner = MainWindow.Pub_Initialize;
                            }
                            catch { }
                            noVIPWindow1.ContinueChangeEven += () =>
                            {
                                TempIsVIPOpen = true;
                            };
                            noVIPWindow1.VIPChangeEven += () =>
                            {
                                isVIP = true;

                            };
                            noVIPWindow1.ShowDialog();

                        });
                        if (isVIP)
                        {
                            return;
                        }

                        if (TempIsVIPOpen)
                        {
                            AssemblyInfoHelpBase.FreeTimesNumBer++;
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                        }
                        else
                        {
                            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                            return;
                        }
                        // The batch is cut to the uses left, taken in list order: with a stored
                        // count of 1, freetimesnum is 2, so only the first two items are queued.
                        freetimesnum = 3 - int.Parse(freetimesdata);
                        tempObc = tempObc.Take(freetimesnum).ToList();
                    }
                }

                // The overall bar is reset and the button disabled before queueing; SetActiveTasks
                // enables the button again once no task is active.
                Dispatcher.Invoke(() =>
                {
                    this.PrgAll.Value = 0;
                    BtnConversion.IsEnabled = false;
                });

                OutputImageFormatHelpBase outputImageFormat = null;
                // Values are read on the UI thread, and one OutputImageFormatHelpBase instance is
                // assigned to every item in the batch.
                Dispatcher.Invoke(() =>
                {
                    int scalePercent = (int)Math.Round(slider1.Value, MidpointRounding.AwayFromZero);
                    int quality = (int)Math.Round(slider2.Value, MidpointRounding.AwayFromZero);
                    outputImageFormat = new OutputImageFormatHelpBase(CmbDCGS.SelectedItem as GlobalComboBox, scalePercent, quality, CmbDPI.SelectedItem as GlobalComboBox);
                });

                // The batch flag is set only once the batch is queued, so an empty list, a running
                // conversion or a declined trial leaves it clear. The batch size is recorded so
                // SetPrgAll can report overall progress as finished items over this count.
                this.IsConverted = true;
                IsConvertedArrayCount = tempObc.Count();
                foreach (ImageFormatConversionItem item in tempObc)
                {
                    // Each item gets its own token source, so the row click can cancel one item
                    // without touching the rest.
                    item.Cts = new CancellationTokenSource();
                    item.OutputFormat = outputImageFormat;
                    FfmpegTaskManager1.Enqueue(item);
                }
            }
            catch (Exception ee)
            {
                LogHelpBase.LogException(ee, "error_log");
            }
        }

        /// <summary>
        /// number1's side of the sync: returns while slider1 is writing into it, and raises
        /// Isnumber1 while it writes the new value into slider1.
        /// </summary>
        private void NumberTextBoxStyleUC_NumberValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            if (Isslider1)
            {
                return;
            }
            Isnumber1 = true;
            slider1.Value = e.NewValue;
            Isnumber1 = false;
        }

        /// <summary>
        /// number2's side of the same sync with slider2, guarded by Isslider2 and Isnumber2.
        /// </summary>
        private void number2_NumberValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            if (Isslider2)
            {
                return;
            }
            Isnumber2 = true;
            slider2.Value = e.NewValue;
            Isnumber2 = false;
        }

        #region 添加文件相关事件
        /// <summary>
        /// A cancelled or empty selection returns before AddFile, which needs at least one path.
        /// </summary>
        private void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            var OpenFileArray = ImageFormatHelpBase.OpenFileImageDialog();
            if (OpenFileArray == null || (OpenFileArray != null && OpenFileArray.Length == 0)) return;

            AddFile(OpenFileArray);
        }

        /// <summary>
        /// Folder selection yields a list of image paths; null or empty returns, and anything else
        /// is passed to AddFile as an array.
        /// </summary>
        private void BtnOpenFole_Click(object sender, RoutedEventArgs e)
        {
            var paths = ImageFormatHelpBase.OpenFolderImage();
            if (paths == null || paths?.Count <= 0) return;

            AddFile(paths.ToArray());
        }

        /// <summary>
        /// Shows a progress window and processes paths on a pool task, collecting new items in a
        /// local list; a continuation then adds them to Obc on the UI thread and reports failed and
        /// duplicate paths. fileArray must hold at least one path, because the first is shown
        /// before the loop starts.
        /// </summary>
        public void AddFile(string[] fileArray)
        {
            var IsCancel = false;

            var ErrorMsgArray = new List<string>();
            var AnyMsgArray = new List<string>();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

            // Counts added files plus one and grows only on success. For four files with the
            // second a duplicate, progress reads 25%, 50%, 50%, 75%.
            int AddFileIndex = 1;

            AddFileProgressWindow addFileProgress = new AddFileProgressWindow();
            try
            {
                addFileProgress.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            // The flag is read at the top of each pass, so the file in progress finishes; items
            // already collected are still added to Obc.
            addFileProgress.OnCancelChanged += () =>
            {
                IsCancel = true;
            };
            addFileProgress.SetIndexData("添加进度", fileArray[0], "正在添加中", fileArray.Length, AddFileIndex);
            addFileProgress.Show();

            // Filled only by the pool task and read only in its continuation, after the task has
            // ended.
            List<ImageFormatConversionItem> tempObc = new List<ImageFormatConversionItem>();
            Task.Factory.StartNew(() =>
            {
                foreach (string item in fileArray)
                {
                    try
                    {
                        {
                            if (IsCancel)
                            {
                                break;
                            }
                            Dispatcher.Invoke(() =>
                            {
                                addFileProgress.SetData(item, (double)AddFileIndex / fileArray.Length * 100, AddFileIndex);
                            });
                        }

                        // Duplicates are matched by exact FilePath against items already in Obc;
                        // new items reach Obc only after the loop, so a path repeated within
                        // fileArray is not caught by this check.
                        if (this.VM.Obc.Any(w => w.FilePath == item))
                        {
                            AnyMsgArray.Add(item);
                            continue;
                        }

                        ImageFormatConversionItem itemVM = new ImageFormatConversionItem();
                        itemVM.FilePath = item;
                        var sourcePath = item;


                        // Format is the extension without its dot, in upper case: "photo.jpeg"
                        // gives "JPEG".
                        itemVM.Format = Path.GetExtension(item).TrimStart('.').ToUpper();
                        itemVM.FileName = Path.GetFileName(item);
                        var tempArray = ImageFormatHelpBase.ImageFileDcrawFormat.Split(';').ToList();
                        tempArray.ForEach(f => { f = f.Trim('*'); });

                        // A file counts as a dcraw format when any entry of ImageFileDcrawFormat
                        // contains "*." plus the lower-case format; for example "CR2" looks for
                        // "*.cr2".
                        if (tempArray.Any(w => w.Contains("*." + itemVM.Format.ToLower())))
                        {
                            // The file is copied into a folder named after the file, without its
                            // extension, under ImageFileDcrawPath, taken through ReFoleName;
                            // SetDcraw then works on the copy, and an empty result marks the
                            // source path as failed.
                            var foleName = Path.Combine(ImageFormatHelpBase.ImageFileDcrawPath, Path.GetFileNameWithoutExtension(item));
                            foleName = FileHelpBase.ReFoleName(foleName);
                            if (!Directory.Exists(foleName))
                            {
                                Directory.CreateDirectory(foleName);
                            }
                            foleName = Path.Combine(foleName, Path.GetFileName(item));
                            File.Copy(item, foleName);
                            sourcePath = ImageFormatHelpBase.SetDcraw(foleName);
                            if (string.IsNullOrWhiteSpace(sourcePath))
                            {
                                ErrorMsgArray.Add(item);
                                continue;
                            }
                        }

                        // A .livp package is swapped for the HEIC file inside it when Livp finds
                        // one; otherwise processing goes on with the .livp path.
                        if (Path.GetExtension(sourcePath).ToLower() == ".livp")
                        {
                            var heicPath = Livp(sourcePath);
                            if (heicPath != null && System.IO.File.Exists(heicPath))
                            {
                                sourcePath = heicPath;
                            }
                        }

                        // A buffer that is present but empty marks the file as failed; a null
                        // ImageInfo sends it to the fallback branch below.
                        var ImageInfo = ImageFormatHelpBase.GetImageInfo(sourcePath, out var buffer);
                        if (buffer != null && buffer.Length == 0)
                        {
                            ErrorMsgArray.Add(item);
                            continue;
                        }
                        if (ImageInfo != null)
                        {
                            var realPath = sourcePath;
                            var tempWidth = ImageInfo.Width;
                            var tempHeight = ImageInfo.Height;
                            // Any image larger than 1920x1080 on either side is replaced by a
                            // resized copy, and the stored size is the copy's own, so a 4000x3000
                            // photo is listed as its scaled 1440*1080.
                            if (ImageInfo.Width > 1920 || ImageInfo.Height > 1080)
                            {
                                // The resized copy replaces sourcePath, and its width and height
                                // are read back from the new file.
                                sourcePath = ImageFormatHelpBase.SafeLoadAndResize(sourcePath, out int originalWidth, out int originalHeight, maxWidth: 1920, maxHeight: 1080);
                                var resizedInfo = ImageFormatHelpBase.GetImageInfo(sourcePath, out _);
                                tempWidth = resizedInfo.Width;
                                tempHeight = resizedInfo.Height;
                                realPath = sourcePath;

                                ImageInfo.Height = tempHeight;
                                ImageInfo.Width = tempWidth;
                                // Forces a full collection and waits for finalizers before the
                                // next file is read.
                                System.GC.Collect();
                                System.GC.WaitForPendingFinalizers();
                            }

                            // Size and ImageBuffer come from the buffer read before any resize,
                            // while RealPath and the stored size point at the resized copy when
                            // one was made.
                            itemVM.RealPath = realPath;
                            itemVM.ImageBasicInfoItem = ImageInfo;
                            itemVM.SourceWidth = tempWidth;
                            itemVM.SourceHeight = tempHeight;
                            itemVM.WHValue = $"{tempWidth}*{tempHeight}";

                            itemVM.Size = buffer.Length;

                            itemVM.ImageBuffer = buffer;


                        }
                        else
                        {
                            // Fallback when no info was read: SafeLoadAndResize reports the
                            // original size, so WHValue shows that size here, unlike the branch
                            // above. If the returned path does not exist the file is marked
                            // failed.
                            sourcePath = ImageFormatHelpBase.SafeLoadAndResize(sourcePath, out int originalWidth, out int originalHeight, maxWidth: 1920, maxHeight: 1080);
                            itemVM.SourceWidth = originalWidth;
                            itemVM.SourceHeight = originalHeight;
                            itemVM.WHValue = $"{originalWidth}*{originalHeight}";
                            if (System.IO.File.Exists(sourcePath))
                            {
                                var imageInfo1 = ImageFormatHelpBase.GetImageInfo(sourcePath, out var buffer1);
                                if (imageInfo1 != null)
                                {
                                    itemVM.ImageBasicInfoItem = imageInfo1;
                                    // Size is set only when the second read returns info, but
                                    // RealPath and ImageBuffer are set either way.
                                    itemVM.Size = buffer1.Length;
                                }
                                itemVM.RealPath = sourcePath;

                                itemVM.ImageBuffer = buffer1;

                            }
                            else
                            {
                                ErrorMsgArray.Add(item ?? "");
                                continue;
                            }
                        }

                        // Only items that got this far are added and counted; duplicates and
                        // failures skip this step through continue or the catch.
                        tempObc.Add(itemVM);
                        AddFileIndex++;
                    }
                    catch (Exception EE)
                    {
                        // A failure on one file is listed and logged, and the loop goes on with
                        // the next file.
                        ErrorMsgArray.Add(item);
                        LogHelpBase.LogException(EE, "error_log");
                    }

                }
            }).ContinueWith(t =>
            {
                // Obc is changed only here, on the UI thread, after all files have been processed
                // or the loop was cancelled.
                Dispatcher.Invoke(() =>
                {


                    foreach (ImageFormatConversionItem item in tempObc)
                    {
                        item.GetHashCodeStr();
                        this.VM.Obc.Add(item);
                    }

                    // The progress window closes and the mask is removed before any warning; each
                    // warning then sets and clears the mask itself, failures first, then
                    // duplicates.
                    addFileProgress.Close();
                    MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);

                    if (ErrorMsgArray?.Count > 0)
                    {
                        WarningMessageShow(ErrorMsgArray);
                    }
                    if (AnyMsgArray?.Count > 0)
                    {
                        WarningMessage3Show(AnyMsgArray);
                    }

                });

            });
        }
        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="tempFolderPath"></param>
        public void AddFolder(string tempFolderPath)
        {
            // Checks the folder the same three ways as BtnSelePath_Click, in the same order. It
            // then lists every file in all subfolders, and warns and stops when there are none or
            // none match ImageFileFormat; otherwise it passes the matches to AddFile.
            if (string.IsNullOrWhiteSpace(tempFolderPath))
            {
                return;
            }
            if (!FileHelpBase.IsValidPath(tempFolderPath))
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹不是一个有效的路径，请重新选择。", "选择的文件夹不是一个有效的路径，请重新选择。");
                warningMessageWindow.ShowDialog();
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }
            if (!FileHelpBase.CheckFolderAccess(tempFolderPath))
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径没有权限访问，请重新选择。", "选择的文件夹的路径没有权限访问，请重新选择。");
                warningMessageWindow.ShowDialog();
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }
            if (!FileHelpBase.CheckDriveExists(tempFolderPath))
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "选择的文件夹的路径存放位置有异常，请重新选择。", "选择的文件夹的路径存放位置有异常，请重新选择。");
                warningMessageWindow.ShowDialog();
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }


            var allfilelist = Directory.EnumerateFiles(tempFolderPath, "*.*", SearchOption.AllDirectories).ToList();
            if (allfilelist == null || allfilelist?.Count <= 0)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "这个文件夹没有找到图片文件。", "这个文件夹没有找到图片文件。");
                warningMessageWindow.ShowDialog();
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }

            // Builds the extension list from ImageFileFormat the same way AddFile treats
            // ImageFileDcrawFormat, then passes it to FileHelpBase.GetFiles to filter the folder.
            var tempArray = ImageFormatHelpBase.ImageFileFormat.Split(';').ToList();
            tempArray.ForEach(f => { f = f.Trim('*'); });


            var imagefilelist = FileHelpBase.GetFiles(tempFolderPath, tempArray.ToList());
            if (imagefilelist == null || imagefilelist?.Count <= 0)
            {
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
                WarningMessageWindow warningMessageWindow = new WarningMessageWindow(WarningMessageType.Warning, "提示", "这个文件夹没有找到图片文件。", "这个文件夹没有找到图片文件。");
                warningMessageWindow.ShowDialog();
                MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
                return;
            }
            // The mask set here is removed by AddFile's continuation once adding finishes.
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            AddFile(imagefilelist.ToArray());
        }

        /// <summary>
        /// Lists failed paths in a modal window owned by Application.Current.MainWindow; after it
        /// closes, the main window is activated and the mask removed.
        /// </summary>
        public void WarningMessageShow(List<string> listarray)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            WarningMessage2Window warningMessageWindow = new WarningMessage2Window(listarray);
            try
            {
                warningMessageWindow.Owner = Application.Current.MainWindow;
            }
            catch { }
            warningMessageWindow.ShowDialog();

            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }
        /// <summary>
        /// Same flow as WarningMessageShow, using WarningMessage3Window; AddFile passes it the
        /// paths that were already in the list.
        /// </summary>
        public void WarningMessage3Show(List<string> listarray)
        {
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);
            WarningMessage3Window warningMessageWindow = new WarningMessage3Window(listarray);
            try
            {
                warningMessageWindow.Owner = Application.Current.MainWindow;
            }
            catch { }
            warningMessageWindow.ShowDialog();
            MainWindow.Pub_Initialize.Activate();
            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
        }
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        { // 当文件被拖拽进窗口时触发
            try
            {
                // The copy cursor is offered only when IsValidImageFile accepts the dragged data
                // against ImageFileFormat; any exception leaves the effect unchanged.
                if (ImageFormatHelpBase.IsValidImageFile(e, ImageFormatHelpBase.ImageFileFormat))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            catch { }
        }

        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            // 当文件在窗口上拖动时触发
            try
            {
                // Repeats the DragEnter test on every move, so the effect stays in step with the
                // data under the pointer.
                if (ImageFormatHelpBase.IsValidImageFile(e, ImageFormatHelpBase.ImageFileFormat))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;

                }
            }
            catch { }
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        { // 当文件被释放时触发
            try
            {
                // Accepted image files go straight to AddFile; anything else is tested as a
                // folder.
                if (ImageFormatHelpBase.IsValidImageFile(e, ImageFormatHelpBase.ImageFileFormat))
                {
                    string[]? openFileArray = (string[]?)e.Data.GetData(DataFormats.FileDrop);
                    if (openFileArray == null || (openFileArray != null && openFileArray.Length == 0)) return;
                    // Marks the drop as handled before adding the files.
                    e.Handled = true;
                    AddFile(openFileArray);
                }
                else
                {
                    string[] paraFolderArray = ((string[])e.Data.GetData(DataFormats.FileDrop));

                    // Only the first dropped entry is tested, and only a folder is added; other
                    // entries are ignored.
                    if (Directory.Exists(paraFolderArray[0]))
                    {
                        AddFolder(paraFolderArray[0]);
                    }


                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Clears the whole list after confirmation. It is refused when the list is empty or any
        /// item is in the 开始转换 state, and Clear then runs Obc_CollectionChanged, which restores the
        /// empty state.
        /// </summary>
        private void BtnRemovedFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.VM.Obc.Count <= 0) return;
            if (this.VM.Obc.Any(w => w.ConversionState == SwitchingStateType.开始转换))
            {
                return;
            }

            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Visible);

            RemovedFileWindow2 removedFileWindow = new RemovedFileWindow2();
            try
            {
                removedFileWindow.Owner = MainWindow.Pub_Initialize;
            }
            catch { }
            var resul = removedFileWindow.ShowDialog();

            MainWindow.Pub_Initialize.SetMaskLayer(Visibility.Collapsed);
            if (resul.GetValueOrDefault())
            {

                this.VM.Obc?.Clear();
            }
        }


        /// <summary>
        /// 设置进度
        /// </summary>
        /// <param name="prgvalue"></param>
        private void SetPrgAll(double prgvalue = 100)
        {
            // In a batch the bar shows finished items over the batch size, using activeTasks at
            // the moment the handler runs: a batch of 5 with 2 still active gives 3 / 5 * 100 =
            // 60. Outside a batch it takes prgvalue, which every handler passes as 100.
            PrgAll.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (IsConverted)
                    {
                        var tempSuccessArrayCount = IsConvertedArrayCount - FfmpegTaskManager1.activeTasks;
                        this.PrgAll.Value = ((double)tempSuccessArrayCount / IsConvertedArrayCount) * 100;
                    }
                    else
                    {
                        this.PrgAll.Value = prgvalue;
                    }

                }
                catch (Exception ex)
                {
                    // Any failure while setting the value resets the bar to 0.
                    this.PrgAll.Value = 0;
                    return;
                }
            });
        }

        #region livp格式
        /// <summary>
        /// Extracts a .livp package with 7-Zip into a new temp folder of its own and returns the
        /// first .heic file found, or null when extraction fails or no HEIC is present.
        /// </summary>
        private string? Livp(string filelivp)
        {
            // Stays null unless a .heic file is found, so every failure path returns null.
            string? heicpath = null;
            try
            {
                // The folder name carries the time and a new GUID, so two packages extracted
                // within the same second get separate folders.
                var savepath1 = Path.Combine(System.IO.Path.GetTempPath(), AssemblyInfoHelpBase.Title, "temp_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N"));

                if (!System.IO.Directory.Exists(savepath1))
                {
                    System.IO.Directory.CreateDirectory(savepath1);
                }
                // A false result from ExtractFile is treated like an empty extraction: both throw
                // into the catch below, which returns null.
                if (SevenZipHelper.ExtractFile(AssemblyInfoHelpBase._7zToolPath, filelivp, savepath1))
                {
                    var listfilepath = FileHelpBase.GetFiles(savepath1, null);
                    if (listfilepath == null || listfilepath?.Count <= 0)
                    {
                        throw new Exception();
                    }
                    else
                    {
                        // Takes the first file in the returned order whose extension is .heic in
                        // any letter case, such as "IMG.HEIC"; files without an extension are
                        // skipped.
                        foreach (var item in listfilepath)
                        {
                            try
                            {
                                var tempExtension = Path.GetExtension(item);
                                if (string.IsNullOrWhiteSpace(tempExtension))
                                {
                                    continue;
                                }
                                if (tempExtension.ToLower() == ".heic")
                                {
                                    heicpath = item;
                                    break;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception eee)
            {
                heicpath = null;
            }
            return heicpath;
        }
        #endregion
    }
}
