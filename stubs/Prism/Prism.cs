// Stand-in for the Prism library (PrismApplication, its container and DelegateCommand): only the
// members AlleRia calls, doing their plain work. The real Prism packages are not served here.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    internal class SimpleContainer : IContainerProvider, IContainerRegistry
    {
        /// <summary>
        /// Ignores registrations and needs a parameterless constructor, unlike Prism's DryIoc
        /// container, which injects constructor arguments.
        /// </summary>
        public T Resolve<T>() => Activator.CreateInstance<T>();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        private readonly SimpleContainer container = new SimpleContainer();

        public IContainerProvider Container => container;

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            RegisterTypes(container);
            MainWindow = CreateShell();
            MainWindow.Show();
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod) => this.executeMethod = executeMethod;

        /// <summary>
        /// Drops handlers; Prism's DelegateCommand keeps them and raises the event.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => executeMethod();
    }
}
