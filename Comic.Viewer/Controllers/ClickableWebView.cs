/*
 * Wraps a hybrid web view so that clicks and settled scroll positions in the loaded page reach
 * .NET code. After each page finishes loading, the view injects a script, and that script calls
 * back through the named callbacks registered in the constructor. A click goes to "invokeClick",
 * which raises Clicked and then runs ClickCommand. A scroll that has stopped for two seconds is
 * reported as bottom reached, top reached or a plain scroll. ScrollTo and ScrollToBottom call
 * functions defined in the same script, so they only act once it has been injected.
 */
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace Comic.Viewer.Controllers
{
    public class ClickableWebView : XLabs.Forms.Controls.HybridWebView
    {
        /// <summary>
        /// BindableProperty Identifier
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(
            "ClickCommand", typeof(ICommand), typeof(ClickableWebView), null, BindingMode.OneWay);

        /// <summary>
        /// the command for binding
        /// </summary>
        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        /// <summary>
        /// Raised for a scroll that lands neither at the top nor near the bottom; Element holds the
        /// page's scrollY value as the callback delivered it.
        /// </summary>
        public event EventHandler<ClickEventArgs> Clicked;
        public event EventHandler<ClickEventArgs> Scrolled;
        /// <summary>
        /// Public delegate fields rather than events; each is invoked with no arguments and only if
        /// non-null.
        /// </summary>
        public Action OnScrolledBottomReached;
        public Action OnScrolledTopReached;

        /// <summary>
        /// Calls the injected scrollWindow function, which passes x and y straight to
        /// window.scrollTo.
        /// </summary>
        public void ScrollTo(decimal x, decimal y)
        {
            CallJsFunction("scrollWindow", x, y);
        }

        public void ScrollToBottom()
        {
            CallJsFunction("scrollToBottom");
        }

        public ClickableWebView()
        {
            var script = new StringBuilder();
            // Reports the clicked element as a single string, for example "tag=IMG id=page1
            // name=undefined" for an image with no name attribute.
            script.Append(@"
                     document.body.addEventListener('click', function(e) {
                     e = e || window.event;
                     var target = e.target || e.srcElement;
                     Native('invokeClick', 'tag='+target.tagName+' id='+target.id+' name='+target.name);
                     });
                        ");

            // Each scroll event restarts a 2000 ms timer, so only the final position after
            // scrolling stops is reported. Bottom means innerHeight + scrollY >= offsetHeight -
            // 30; with innerHeight 800 and offsetHeight 3000, that is scrollY >= 2170. Top means
            // scrollY <= 5. The toBottom flag turns the first settled scroll after scrollToBottom
            // into a plain onScroll, so a programmatic jump does not fire the bottom-reached
            // action.
            script.Append(@"var timer; window.addEventListener('scroll', function(e) {
                        if (timer)
                            clearTimeout(timer);
                       
                        timer = setTimeout(function(){
                        if (window.toBottom === true){
                            window.toBottom = false;
                            Native('onScroll', window.scrollY);
                            return;
                        }
                        
                        if ((window.innerHeight + window.scrollY) >= (document.body.offsetHeight -30)) {
                                Native('onScrolledBottomReached', window.scrollY);
                            }else if (window.scrollY<=5) {
                                 Native('OnScrolledTopReached', window.scrollY);
                            }else {
                                 Native('onScroll', window.scrollY);
                                  }
                        },2000);
                         });");

            script.Append(@"function scrollWindow(x,y){
                            window.scrollTo(x, y);
                          }");

            // Stops 500 px short of the end. With scrollHeight 3000 and innerHeight 800, it
            // scrolls to 1700.
            script.Append(@"function scrollToBottom(){
                            window.toBottom = true;
                            var scrollTo =(document.body.scrollHeight -window.innerHeight) -500;
                            window.scrollTo(0,scrollTo);
                           
                          }");


            // Injection runs on every LoadFinished, so the listeners and functions are added again
            // for each loaded page.
            LoadFinished += (sender, e) =>
            {
                InjectJavaScript(script.ToString());
            };

            // The callback names must match the Native(...) names in the script exactly, including
            // case.
            RegisterCallback("invokeClick", (el) =>
            {
                var args = new ClickEventArgs { Element = el };
                Clicked?.Invoke(this, args);
                ClickCommand?.Execute(args);
            });

            RegisterCallback("onScroll", (el) =>
            {
                var args = new ClickEventArgs { Element = el };
                Scrolled?.Invoke(this, args);
            });

            RegisterCallback("onScrolledBottomReached", (el) =>
            {
                OnScrolledBottomReached?.Invoke();

            });

            // Capital O on purpose, to match the script's 'OnScrolledTopReached' call.
            RegisterCallback("OnScrolledTopReached", (el) =>
             {
                 OnScrolledTopReached?.Invoke();
             });

        }


    }
}
