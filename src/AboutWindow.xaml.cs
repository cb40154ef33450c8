/*
 * Shows the program version and licence details in an about window, animates a pair of eye images
 * on a timer, and opens hyperlinks outside the window. The constructor fills the licence labels
 * from the OhVersion it is given, using one of four outcomes: no version info, an individual
 * licence, a site licence with an error, or a full site licence. Window_Loaded starts the timer,
 * and each tick swaps the two eye elements and sets the delay before the next tick. Any exception
 * in the constructor, loading or link handling goes to HandleError, which shows it in TextError
 * and logs it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ZalreVo
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// One timer drives the whole blink cycle, and each tick changes its Interval for the next
        /// wait.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public AboutWindow(string version, OhVersion ohVersion, string individualLicenceNumber)
        {
            try
            {
                InitializeComponent();

                this.ZalrevoVersion.Content = version;

                if (ohVersion==null )
                {
                    this.LicenceNumber.Content = "Licence Number: Not licenced";
                    this.LicenceName.Visibility = System.Windows.Visibility.Hidden;
                    // Returning here leaves EachPurchase with whatever content the XAML gives it.
                    return;
                }

                if (!UseHelper.HasSiteLicence(ohVersion.Lic))
                {
                    // Padding and then cutting gives exactly 24 characters, so "AB12" gains 20
                    // trailing spaces and a 30-character number keeps only its first 24.
                    this.LicenceNumber.Content = "Licence Number: " + individualLicenceNumber.PadRight(24).Substring(0, 24);
                    this.LicenceName.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {

                    // A site licence with a non-empty ErrorMessage still shows as unlicensed,
                    // unless NoInternet is set, in which case the licence details are shown
                    // anyway.
                    if (!ohVersion.NoInternet && !string.IsNullOrEmpty(ohVersion.ErrorMessage))
                    {
                        this.LicenceNumber.Content = "Licence Number: Not licenced";
                        this.LicenceName.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        // The name and number are fixed at 90 characters with the same
                        // pad-then-cut rule as the individual number.
                        this.LicenceNumber.Content = "Licence Number: " + ohVersion.Lic.LicenceNumber.PadRight(90).Substring(0, 90);
                        this.LicenceName.Content = "Licence Name: " + ohVersion.Lic.OrgName.PadRight(90).Substring(0, 90);
                        // An AccessText is used as the content so that TextWrapping can be set on
                        // the long entitlement text.
                        AccessText o = new AccessText();
                        o.Text = "Your site licence entitles you to install Zalrevo software on any PC at the premises listed above and to use the software simultaneously by as many people as your Number on Roll (NOR) licence allows.  You may also install the Zalrevo software at other premises so long as the purpose is to support use on the listed premises.";
                        o.TextWrapping = TextWrapping.Wrap;
                        this.EachPurchase.Content = o;
                    }
                }

            }
            catch (Exception Ex)
            {
                // Any step after the failing one is skipped, so the labels may be only partly
                // filled.
                HandleError(Ex);
                return;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // The first swap of the eyes comes 3 seconds after the window loads.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 3, 0);
                dispatcherTimer.Start();
                // Stopped with the window, so the dispatcher no longer keeps it alive.
                this.Closed += (s, a) => dispatcherTimer.Stop();
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
                return;
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // While eyes is shown, the tick shows eyes1 instead and keeps it for only 300 ms.
                if (this.eyes.Visibility == Visibility.Visible)
                {
                    this.eyes.Visibility = Visibility.Hidden;
                    this.eyes1.Visibility = Visibility.Visible;
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
                }
                else
                {
                    this.eyes.Visibility = Visibility.Visible;
                    this.eyes1.Visibility = Visibility.Hidden;
                    Random rand = new Random();
                    // Next(0, 4) returns 0 to 3 and only 3 passes, so about one cycle in four
                    // follows up after 200 ms. Otherwise the wait is 2 to 5 whole seconds, because
                    // the upper bound is exclusive.
                    if (rand.Next(0, 4) > 2)
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                    else
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, rand.Next(2, 6), 0);

                }

            }
            catch
            { }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link's absolute URI is passed to Process.Start, and Handled is set only
                // after that call succeeds.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
                return;
            }
        }
        /// <summary>
        /// Both the on-screen text and the log entry carry the message and the stack trace, and the
        /// log entry is tagged "aboutwindow".
        /// </summary>
        private void HandleError(Exception Ex)
        {
            this.TextError.Text = "Error: " + Ex.Message + ":" + Ex.StackTrace;
            this.TextError.Visibility = System.Windows.Visibility.Visible;
            LogHelper.LogError("aboutwindow", Ex.Message, Ex.StackTrace);

        }


    }
}
