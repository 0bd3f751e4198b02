// Stand-in for MoviesFinder, the maker's outside library that no package registry serves: SimpleCommand
// and the services that IOC.Initialize registers (nothing here calls their members).
using System;
using System.Windows.Input;

namespace MoviesFinder
{
    public class SimpleCommand : ICommand
    {
        readonly Action<object> _execute;

        public SimpleCommand(Action<object> execute) => _execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public interface IMovieBasic { }
    public interface IMovieDetail { }
    public interface IIMDbIItemStore<T> { }
    public class InMemoryIMDbMovieBasicStore : IIMDbIItemStore<IMovieBasic> { }
    public class InMemoryIMDbMovieDetailStore : IIMDbIItemStore<IMovieDetail> { }
    public interface IUserNotificationCenter { }
    public class UserNotificationCenter : IUserNotificationCenter { }
    public interface IMemCacheIDGroup { }
    public class MemCacheIDGroup : IMemCacheIDGroup { }
    public interface IProfileIconUpdater { }
    public class ProfileIconUpdater : IProfileIconUpdater { }
    public interface IConsoleTaskService { }
    public class ConsoleTaskSerivce : IConsoleTaskService { }
    public interface ITheFileItemService { }
    public class TheFileItemService : ITheFileItemService { }
    public interface ITypeChecker { }
    public class TypeChecker : ITypeChecker { }
    public interface IMessageCenter { }
    public class UIMessageCenter : IMessageCenter { }
    public interface ISPIMDbService { }
    public class SPIMDbService : ISPIMDbService { }
    public interface ISPIMDbService2 { }
    public class SPIMDbService2 : ISPIMDbService2 { }
    public interface IWatchProvider { }
    public class WatchProvider : IWatchProvider { }
}
