// Stand-in for the Topshelf service host (not served by NuGet here; there is no Windows service
// manager): under Mono it runs the service in the console until Ctrl+C (or SIGTERM), and
// "install" or "uninstall" only print what would be registered.
using System;
using System.Linq;
using Mono.Unix;
using Mono.Unix.Native;

namespace Topshelf
{
    public static class HostFactory
    {
        /// <summary>
        /// Returns nothing in this stub, where Topshelf's Run returns an exit code. Only the first
        /// argument is read, and any word other than install or uninstall, start and stop included,
        /// runs the service in this console; Topshelf would act on the installed service instead.
        /// </summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            HostConfigurator host = new HostConfigurator();
            configure(host);
            host.Run(Environment.GetCommandLineArgs().Skip(1).FirstOrDefault());
        }
    }

    public class HostConfigurator
    {
        private string _serviceName, _displayName, _description, _account, _startMode = "Automatic";
        private Action<string> _start;
        private Action _stop;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            ServiceConfigurator<T> service = new ServiceConfigurator<T>();
            configure(service);
            T instance = null;
            this._start = name => service.Started(instance = service.Factory(name));
            this._stop = () => service.Stopped(instance);
        }

        public void RunAsLocalSystem() { this._account = "LocalSystem"; }
        public void SetServiceName(string name) { this._serviceName = name; }
        public void SetDisplayName(string name) { this._displayName = name; }
        public void SetDescription(string description) { this._description = description; }
        public void StartManually() { this._startMode = "Manual"; }

        internal void Run(string command)
        {
            Console.WriteLine("Service name: {0}\nDisplay name: {1}\nDescription: {2}\nAccount: {3}\nStart mode: {4}",
                this._serviceName, this._displayName, this._description, this._account, this._startMode);
            if (command == "install" || command == "uninstall")
            {
                Console.WriteLine("Would {0} service {1}; there is no service manager here.", command, this._serviceName);
                return;
            }

            UnixSignal[] stopSignals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            this._start(this._serviceName);
            Console.WriteLine("Running; press Ctrl+C to stop.");
            UnixSignal.WaitAny(stopSignals);
            this._stop();
        }
    }

    public class ServiceConfigurator<T>
    {
        internal Func<string, T> Factory;
        internal Action<T> Started, Stopped;

        public void ConstructUsing(Func<string, T> factory) { this.Factory = factory; }
        public void WhenStarted(Action<T> start) { this.Started = start; }
        public void WhenStopped(Action<T> stop) { this.Stopped = stop; }
    }
}
