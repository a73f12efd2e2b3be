/*
 * Keeps the app to one instance per user. The first process creates a named mutex derived from
 * PipeName and shows MainWindow. Any later process writes a single "Activate" line to the named
 * pipe and then shuts down. OnExit cancels the shared token source so that any work observing it
 * can stop.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace DaltaDor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 激活消息管道名称
        /// </summary>
        public static readonly string PipeName = "IMG360_" + Environment.UserName + "_Pipe";
        /// <summary>
        /// Public and static so code elsewhere can hand out its token; it is cancelled once, in
        /// OnExit.
        /// </summary>
        public static CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private Mutex? _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Passes initiallyOwned as true. createdNew is false when another process of the same
            // user already created this mutex. Storing the mutex in a field keeps a reference to
            // it for the app's lifetime.
            _mutex = new Mutex(true, PipeName + "_Mutex", out bool createdNew);
            if (!createdNew)
            {
                //已有实例运行 通知其激活窗口后退出
                try
                {
                    using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                    {
                        // Waits up to 3000 ms for a listener. A timeout or any pipe error is
                        // swallowed, so this second instance still exits.
                        client.Connect(3000);
                        using (var writer = new StreamWriter(client))
                        {
                            writer.WriteLine("Activate");
                        }
                    }
                }
                catch { }
                Shutdown();
                return;
            }
            base.OnStartup(e);
            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _cancellationTokenSource.Cancel();
            base.OnExit(e);
        }
    }
}
