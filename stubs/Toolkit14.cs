// Stand-in for Toolkit14 (dalnefen.Toolkit14), an outside toolkit that no package registry serves:
// view-model base, IoC container, named converters and the extension methods the app calls.
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace dalnefen.Toolkit14
{
    using System;

    /// <summary>Hooks that the app sets and the toolkit uses.</summary>
    public static class Initializer
    {
        public static Action<Action> RunAtUI { get; set; }
        public static Func<Type, bool> IsInterface { get; set; }
        public static Func<Type, Attribute[]> GetAttributes { get; set; }
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual Task LoadAsync() => Task.CompletedTask;

        protected bool Set<T>(string propertyName, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
            => Set(propertyName, ref field, value);

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            Action raise = () => handler(this, new PropertyChangedEventArgs(propertyName));
            if (Initializer.RunAtUI != null) Initializer.RunAtUI(raise); else raise();
        }
    }

    public enum LifetimeType { Transient, Singleton }

    [AttributeUsage(AttributeTargets.Class)]
    public class SingletonAttribute : Attribute { }

    public interface IIoCContainer
    {
        void Register(Type service, Type implementation, LifetimeType lifetime);
        void Register(Type type, LifetimeType lifetime);
        T GetInstance<T>();
    }

    public class IoCContainer : IIoCContainer
    {
        public static IoCContainer Instancce { get; } = new IoCContainer();

        readonly Dictionary<Type, (Type Implementation, LifetimeType Lifetime)> _registrations = new();
        readonly Dictionary<Type, object> _singletons = new();

        public void Register(Type service, Type implementation, LifetimeType lifetime)
        {
            lock (_registrations)
            {
                _registrations[service] = (implementation, lifetime);
                _singletons.Remove(service);
            }
        }

        public void Register(Type type, LifetimeType lifetime) => Register(type, type, lifetime);

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        object GetInstance(Type service)
        {
            (Type Implementation, LifetimeType Lifetime) registration;
            lock (_registrations)
            {
                if (_singletons.TryGetValue(service, out var existing)) return existing;
                if (!_registrations.TryGetValue(service, out registration))
                {
                    var isInterface = Initializer.IsInterface ?? (t => t.IsInterface);
                    if (isInterface(service) || service.IsAbstract)
                        throw new InvalidOperationException($"No implementation is registered for {service.FullName}.");
                    var attributes = Initializer.GetAttributes?.Invoke(service) ?? service.GetCustomAttributes(true).OfType<Attribute>().ToArray();
                    registration = (service, attributes.OfType<SingletonAttribute>().Any() ? LifetimeType.Singleton : LifetimeType.Transient);
                }
            }
            var constructor = registration.Implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var instance = constructor.Invoke(constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray());
            if (registration.Lifetime == LifetimeType.Singleton)
            {
                lock (_registrations)
                {
                    if (_singletons.TryGetValue(service, out var existing)) return existing;
                    _singletons[service] = instance;
                }
            }
            return instance;
        }
    }

    /// <summary>A one-way converter: value and parameter in, converted value out.</summary>
    public class SimpleConverter
    {
        readonly Func<object, object, object> _convert;

        public SimpleConverter(Func<object, object, object> convert) => _convert = convert;

        public object Convert(object value, Type targetType, object parameter, string language) => _convert(value, parameter);

        public object ConvertBack(object value, Type targetType, object parameter, string language) => throw new NotSupportedException();
    }

    public static class FuncConverter
    {
        public static Dictionary<string, SimpleConverter> Converters { get; } = new();
    }

    public static class FuncConverterX
    {
        /// <summary>Registers the toolkit's own converter that the views use: BoolToVisibility (true: visible).</summary>
        public static void InitConverter(Func<object> visibilityCollapsed, Func<object> visibilityVisible, Func<string, string> translate)
        {
            FuncConverter.Converters.TryAdd("BoolToVisibility", new SimpleConverter((v, p) => v is true ? visibilityVisible() : visibilityCollapsed()));
        }
    }
}

namespace System
{
    /// <summary>Toolkit14's extension methods, which the app calls without importing more than System.</summary>
    public static class Toolkit14Extensions
    {
        static readonly HttpClient _http = new();

        public static bool IsNotEmptyItems<T>(this IEnumerable<T> items) => items != null && items.Any();

        public static bool IsEmptyItems<T>(this IEnumerable<T> items) => !items.IsNotEmptyItems();

        public static string ToJSONString(this object value, bool indented = false, bool ignoreNulls = false)
            => JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include });

        public static T FromJSONObject<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        public static string ToBase64(this string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        /// <summary>A hash of the string that is the same on every run (string.GetHashCode is not).</summary>
        public static int GetStringStableHashCode(this string text)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in text)
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public static Task<string> GetUrlStringAsync(this string url) => _http.GetStringAsync(url);

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
