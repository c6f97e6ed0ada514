// Stand-in for MvvmCross 6.4 (not served by any registry): one binding between a property path of the data
// context (source) and a property or field of a target object. Source changes are followed through
// INotifyPropertyChanged at every step of the path and set on the target on the main thread; in two-way mode a
// target that raises PropertyChanged, or an event named "<Property>Changed", writes its value back to the source.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.Logging;

namespace MvvmCross.Binding.Bindings
{
    public interface IMvxBinding : IDisposable
    {
    }

    public interface IMvxUpdateableBinding : IMvxBinding
    {
        object DataContext { get; set; }
    }

    public class MvxPropertyBinding : IMvxUpdateableBinding
    {
        private readonly object _target;
        private readonly string[] _targetPath;
        private readonly string[] _sourcePath;
        private readonly MvxBindingMode _mode;
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _sourceListeners =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        private Action _detachTarget;
        private object _dataContext;
        private bool _updating;

        public MvxPropertyBinding(object target, IEnumerable<string> targetPath, IEnumerable<string> sourcePath, MvxBindingMode mode)
        {
            _target = target ?? throw new ArgumentNullException(nameof(target));
            _targetPath = targetPath.ToArray();
            _sourcePath = sourcePath.ToArray();
            // Default always becomes OneWay in this stub, whereas MvvmCross takes the default mode
            // of the target binding, which is TwoWay for editable text properties.
            _mode = mode == MvxBindingMode.Default ? MvxBindingMode.OneWay : mode;
            if (_targetPath.Length == 0)
                throw new ArgumentException("A binding needs a target property (For)", nameof(targetPath));

            if (_mode == MvxBindingMode.TwoWay || _mode == MvxBindingMode.OneWayToSource)
                AttachTarget();
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                DetachSource();
                if (_mode == MvxBindingMode.OneWayToSource)
                {
                    UpdateSourceFromTarget();
                    return;
                }

                if (_mode != MvxBindingMode.OneTime)
                    AttachSource(value, 0);
                UpdateTargetFromSource();
            }
        }

        public void Dispose()
        {
            DetachSource();
            _detachTarget?.Invoke();
            _detachTarget = null;
        }

        // Listens to each object along the source path; a change anywhere re-listens below it and updates the target.
        private void AttachSource(object current, int index)
        {
            for (var i = index; i < _sourcePath.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged notifying)
                {
                    var name = _sourcePath[i];
                    PropertyChangedEventHandler handler = (sender, args) =>
                    {
                        if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                            OnSourceChanged();
                    };
                    notifying.PropertyChanged += handler;
                    _sourceListeners.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifying, handler));
                }

                current = GetMemberValue(current, _sourcePath[i]);
            }
        }

        private void OnSourceChanged()
        {
            // The listeners below the changed step follow the new object.
            DetachSource();
            AttachSource(_dataContext, 0);
            UpdateTargetFromSource();
        }

        private void DetachSource()
        {
            foreach (var listener in _sourceListeners)
                listener.Key.PropertyChanged -= listener.Value;
            _sourceListeners.Clear();
        }

        private void UpdateTargetFromSource()
        {
            if (_updating)
                return;

            var resolved = TryResolve(_dataContext, _sourcePath, _sourcePath.Length, out var value);
            if (!resolved)
                value = null;

            MvxMainThreadDispatcher.Run(() =>
            {
                _updating = true;
                try
                {
                    SetPath(_target, _targetPath, value);
                }
                catch (Exception exception)
                {
                    MvxLog.Instance?.Warn("Binding of {0} failed: {1}", string.Join(".", _targetPath), exception.Message);
                }
                finally
                {
                    _updating = false;
                }
            });
        }

        private void UpdateSourceFromTarget()
        {
            if (_updating || _dataContext == null || _sourcePath.Length == 0)
                return;

            if (!TryResolve(_target, _targetPath, _targetPath.Length, out var value))
                return;

            _updating = true;
            try
            {
                SetPath(_dataContext, _sourcePath, value);
            }
            catch (Exception exception)
            {
                MvxLog.Instance?.Warn("Binding back to {0} failed: {1}", string.Join(".", _sourcePath), exception.Message);
            }
            finally
            {
                _updating = false;
            }
        }

        // The target tells of its changes through INotifyPropertyChanged or a "<Property>Changed" event.
        private void AttachTarget()
        {
            var name = _targetPath[_targetPath.Length - 1];
            if (!TryResolve(_target, _targetPath, _targetPath.Length - 1, out var owner) || owner == null)
                return;

            if (owner is INotifyPropertyChanged notifying)
            {
                PropertyChangedEventHandler handler = (sender, args) =>
                {
                    if (args.PropertyName == name)
                        UpdateSourceFromTarget();
                };
                notifying.PropertyChanged += handler;
                _detachTarget = () => notifying.PropertyChanged -= handler;
                return;
            }

            var changedEvent = owner.GetType().GetEvent(name + "Changed", BindingFlags.Public | BindingFlags.Instance);
            if (changedEvent == null)
                return;

            var onChanged = typeof(MvxPropertyBinding).GetMethod(nameof(OnTargetChanged), BindingFlags.NonPublic | BindingFlags.Instance);
            Delegate eventHandler;
            try
            {
                eventHandler = Delegate.CreateDelegate(changedEvent.EventHandlerType, this, onChanged);
            }
            catch (ArgumentException)
            {
                return;
            }

            changedEvent.AddEventHandler(owner, eventHandler);
            _detachTarget = () => changedEvent.RemoveEventHandler(owner, eventHandler);
        }

        private void OnTargetChanged(object sender, EventArgs args)
        {
            UpdateSourceFromTarget();
        }

        private static bool TryResolve(object root, string[] path, int length, out object value)
        {
            value = root;
            for (var i = 0; i < length; i++)
            {
                if (value == null)
                    return false;
                value = GetMemberValue(value, path[i]);
            }

            return true;
        }

        private static void SetPath(object root, string[] path, object value)
        {
            if (!TryResolve(root, path, path.Length - 1, out var owner) || owner == null)
                return;

            var name = path[path.Length - 1];
            var type = owner.GetType();
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (property != null)
            {
                if (property.CanWrite)
                    property.SetValue(owner, ConvertTo(value, property.PropertyType));
                return;
            }

            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            field?.SetValue(owner, ConvertTo(value, field.FieldType));
        }

        private static object GetMemberValue(object owner, string name)
        {
            var type = owner.GetType();
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (property != null)
                return property.CanRead ? property.GetValue(owner) : null;
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return field?.GetValue(owner);
        }

        private static object ConvertTo(object value, Type targetType)
        {
            if (value == null)
                return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? Activator.CreateInstance(targetType) : null;
            if (targetType.IsInstanceOfType(value))
                return value;

            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying.IsEnum)
                return value is string text ? Enum.Parse(underlying, text) : Enum.ToObject(underlying, value);
            if (underlying == typeof(string))
                return System.Convert.ToString(value, CultureInfo.CurrentCulture);
            return System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
        }
    }
}
