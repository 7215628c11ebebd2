/*
 * Hosts a WebView2 browser that opens NavigationPolicy.Home and keeps it on addresses
 * NavigationPolicy.Trusted accepts, handing user-initiated external links to the system. Loaded
 * starts InitializeBrowser, and the ready flag is set only after every handler is attached. That
 * flag decides whether Reload navigates home or retries initialization. Any failure hides the
 * browser behind a status panel with a Retry button.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;

namespace Obbera;

public partial class MainWindow:Window
{
    /// <summary>
    /// initializing stops a second InitializeBrowser call from overlapping a running one; once set,
    /// ready never goes back to false.
    /// </summary>
    bool initializing,ready;

    public MainWindow()
    {
        InitializeComponent();
        Loaded+=async(_,_)=>await InitializeBrowser();
        Closed+=(_,_)=>Web.Dispose();
        PreviewKeyDown+=(_,e)=>
        {
            // && binds tighter than ||, so this matches Ctrl+R with no other modifier held, or F5
            // with any modifiers.
            if(e.Key==Key.R&&Keyboard.Modifiers==ModifierKeys.Control||e.Key==Key.F5)
            {
                e.Handled=true;
                Reload();
            }
        };
    }

    /// <summary>
    /// runtime true also shows the runtime download link; only the missing-runtime case passes it.
    /// </summary>
    void ShowStatus(string message,bool runtime=false)
    {
        Web.Visibility=Visibility.Hidden;
        StatusPanel.Visibility=Visibility.Visible;
        StatusText.Text=message;
        Retry.Visibility=Visibility.Visible;
        RuntimeLink.Visibility=runtime?Visibility.Visible:Visibility.Collapsed;
    }

    async Task InitializeBrowser()
    {
        if(initializing)return;
        initializing=true;
        try
        {
            // Browser profile data lives under the user's local app data, in OBBERA\WebView2.
            var userData=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"OBBERA","WebView2");
            var env=await CoreWebView2Environment.CreateAsync(userDataFolder:userData);
            await Web.EnsureCoreWebView2Async(env);
            Web.DefaultBackgroundColor=System.Drawing.Color.FromArgb(6,21,27);
            var core=Web.CoreWebView2;
            core.Settings.AreHostObjectsAllowed=false;
            core.Settings.IsWebMessageEnabled=false;
            core.Settings.UserAgent+=" OBBERAWindows/0.1";
            // Any navigation that fails the check is cancelled; only a user-initiated http, https
            // or mailto one then goes to the system handler.
            core.NavigationStarting+=(_,e)=>
            {
                if(NavigationPolicy.Trusted(e.Uri))return;
                e.Cancel=true;
                if(e.IsUserInitiated&&NavigationPolicy.External(e.Uri))OpenExternal(e.Uri);
            };
            // No second window is ever opened: allowed targets load in this same view instead.
            core.NewWindowRequested+=(_,e)=>
            {
                e.Handled=true;
                if(!e.IsUserInitiated)return;
                if(NavigationPolicy.Trusted(e.Uri))core.Navigate(e.Uri);
                else if(NavigationPolicy.External(e.Uri))OpenExternal(e.Uri);
            };
            core.PermissionRequested+=(_,e)=>
            {
                // Default keeps WebView2's usual handling, and only when both the requesting
                // address and the current page pass the check; everything else is denied.
                e.State=NavigationPolicy.Trusted(e.Uri)&&NavigationPolicy.Trusted(core.Source)?CoreWebView2PermissionState.Default:CoreWebView2PermissionState.Deny;
            };
            core.DownloadStarting+=(_,e)=>
            {
                if(!NavigationPolicy.Trusted(core.Source))
                {
                    e.Cancel=true;
                    return;
                }
                // Leaving Handled false lets WebView2 show its own download UI.
                e.Handled=false;
            };
            core.NavigationCompleted+=(_,e)=>
            {
                if(e.IsSuccess){StatusPanel.Visibility=Visibility.Collapsed;Web.Visibility=Visibility.Visible;}
                else if(e.WebErrorStatus!=CoreWebView2WebErrorStatus.OperationCanceled)
                    ShowStatus("Не удалось открыть OBBERA. Проверьте подключение к интернету и попробуйте снова.");
            };
            core.ProcessFailed+=(_,_)=>ShowStatus("Окно OBBERA остановилось. Закройте приложение и откройте снова.");
            // Set before the first Navigate so a later Reload just navigates home instead of
            // re-creating the environment.
            ready=true;
            core.Navigate(NavigationPolicy.Home);
        }
        catch(WebView2RuntimeNotFoundException)
        {
            ShowStatus("Для OBBERA нужен компонент Microsoft WebView2. Установите его и нажмите «Повторить».",true);
        }
        catch(Exception)
        {
            ShowStatus("Не удалось запустить OBBERA. Закройте приложение и попробуйте снова.");
        }
        finally{initializing=false;}
    }

    void Reload()
    {
        // Before ready, the discard starts initialization without awaiting it; its own catch
        // blocks handle failures.
        if(ready)Web.CoreWebView2.Navigate(NavigationPolicy.Home);
        else _=InitializeBrowser();
    }
    void Retry_Click(object sender,RoutedEventArgs e)=>Reload();
    void Runtime_Click(object sender,RoutedEventArgs e)=>OpenExternal("https://go.microsoft.com/fwlink/p/?LinkId=2124703");
    static void OpenExternal(string url)
    {
        // UseShellExecute makes the OS open the address with its default handler, such as a
        // browser or mail client.
        try{Process.Start(new ProcessStartInfo(url){UseShellExecute=true});}
        catch{MessageBox.Show("Не удалось открыть ссылку в браузере.","OBBERA");}
    }
}
