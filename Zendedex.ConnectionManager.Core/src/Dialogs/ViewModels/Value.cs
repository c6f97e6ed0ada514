/*
 * Editable wrappers that let dialog view models hold a pending copy of an entity property and
 * write it back only on Save. Value keeps StartValue and CurrentValue and raises the owning view
 * model's property change under a given name on each real edit. It also registers itself in the
 * view model's Container when that view model is an IValueContainer. ContainerValue stores an
 * index into a key list and supplies plain or localized labels for a picker, with index 0 saved as
 * null when Restricted. BulkValue edits one property across several entities at once, starting
 * from their shared value, and finds the property by loosened name matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// Property is set only by the protected constructor or by a subclass. So a Value built from a
    /// plain value has no entity to write to, and its Save does nothing.
    /// </summary>
    public class Value<TEntity, TField> : IValue where TEntity : class
    {
        private bool _canEdit = true;
        private string _propertyName;
        protected TEntity One;

        /// <summary>
        /// Resolves Property by reflection on the entity's runtime type but does not call Init. A
        /// subclass using this constructor must call Init itself, since ViewModel stays null until
        /// then.
        /// </summary>
        protected Value(TEntity one, string propertyName, Action<TField> update)
        {
            One = one;
            _update = update;

            Property = One.GetType().GetProperty(propertyName);
        }

        private readonly Action<TField> _update;

        protected PropertyInfo Property;

        protected MvxViewModel ViewModel;

        protected TField CurrentValue;
        protected TField StartValue;

        public Value(MvxViewModel viewModel, string propertyName, TField value, Action<TField> update = null)
        {
            _update = update;
            Init(viewModel, propertyName, value);
        }

        public Value(MvxViewModel viewModel, string propertyName, TEntity one, Action<TField> update = null) :
            this(one, propertyName, update)
        {
            // Reads the entity's present value as the start value. The cast throws if the
            // property's type does not match TField.
            Init(viewModel, propertyName, (TField) Property.GetValue(one));
        }

        protected void Init(MvxViewModel viewModel, string propertyName, TField value)
        {
            ViewModel = viewModel;
            _propertyName = propertyName;
            CurrentValue = StartValue = value;

            if (viewModel is IValueContainer valueContainer)
            {
                valueContainer.Container.Add(this);
            }
        }

        /// <summary>
        /// A field with CanEdit off never reports changes, so Save skips it even if V was altered.
        /// </summary>
        public bool HasChanges => CanEdit && !(Equals(CurrentValue, StartValue));

        public TField V
        {
            get => CurrentValue;
            set
            {
                // Equal assignments are ignored, so the update callback and the notification fire
                // only on real changes.
                if (Equals(CurrentValue, value))
                {
                    return;
                }

                CurrentValue = value;
                _update?.Invoke(CurrentValue);
                // Raised under the name given to Init, not under Property.Name.
                _ = ViewModel.RaisePropertyChanged(_propertyName);
            }
        }

        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                _canEdit = value;
                _ = ViewModel.RaisePropertyChanged(_propertyName);
            }
        }

        public void Save()
        {
            if (!HasChanges)
            {
                return;
            }

            if (Property != null)
            {
                Property.SetValue(One, CurrentValue);
            }
        }

        /// <summary>
        /// Lets a Value stand wherever a TField is expected. Applying it to a null wrapper throws.
        /// </summary>
        public static implicit operator TField(Value<TEntity, TField> @object)
        {
            return @object.CurrentValue;
        }
    }

    /// <summary>
    /// CurrentValue is an index into Keys and into the label list, not the key itself. With
    /// Restricted, index 0 stands for the empty choice.
    /// </summary>
    public class ContainerValue<TEntity, TKey> : Value<TEntity, int>, IValue where TEntity : class where TKey : class
    {
        public ContainerValue(bool isMac, MvxViewModel viewModel, string propertyName, TEntity one, List<TKey> keys,
            bool restricted, Action<int> update = null, List<string> val = null) : base(one, propertyName, update)
        {
            Keys = keys;
            Restricted = restricted;
            // The label source is chosen from the first key's type, so keys must not be empty.
            var fieldType = keys[0].GetType();
            // The language binder is static: it is created on first use and then shared by every
            // ContainerValue.
            if (_value == null)
            {
                var localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
                _value = localization.GetTextSource("");
            }

            if (val != null) _container = val;
            else if (fieldType == typeof(string))
            {
                _container = keys.Select(d => d as string).ToList();
            }
            else if (fieldType == typeof(int))
            {
                _container = keys.Select(d => d.ToString()).ToList();
            }
            else
            {

                // Other key types are shown through localized text looked up as "$TypeName.key".
                // For example, key Large of type Size is looked up as "$Size.Large".
                _container = keys.Select(d => _value.GetText(string.Format("${0}.{1}", fieldType.Name, d))).ToList();
            }

            // When isMac is false, Values omits the first label. An index into that shorter list
            // lines up with CurrentValue only through the +1 that V adds when Restricted.
            _cut = isMac ? _container : _container.GetRange(1, _container.Count - 1);
            var current = (TKey)Property.GetValue(one);
            // A null key starts at index 0. A key missing from Keys gets IndexOf's -1.
            Init(viewModel, propertyName, current != null ? keys.IndexOf(current) : 0);
        }

        private List<TKey> Keys;
        private static IMvxLanguageBinder _value;
        private List<string> _container, _cut;
        private bool _restricted;

        public string Value
        {
            get => _container[CurrentValue];
            // Setting a label that is not in the list stores -1.
            set => base.V = _container.IndexOf(value);
        }

        public int Index
        {
            get => CurrentValue;
            set => base.V = value;
        }

        public new int V
        {
            get => CurrentValue;
            // Shifts a picker index past the empty entry, so with Restricted, V = 0 stores index
            // 1. The getter returns the raw index without the shift.
            set => base.V = value + (Restricted ? 1 : 0);
        }

        /// <summary>
        /// Re-implements IValue.Save, so calls made through the interface store the key at
        /// CurrentValue rather than the int. For example, with keys [A, B, C] and Restricted, index
        /// 0 saves null and index 2 saves C.
        /// </summary>
        void IValue.Save()
        {
            if (!HasChanges) return;
            Property.SetValue(One, CurrentValue > 0 || !Restricted ? Keys[CurrentValue] : null);
        }

        public override string ToString()
        {
            // Matches Save: the empty entry of a restricted list prints as null.
            return CurrentValue > 0 || !Restricted ? _container[CurrentValue] : null;
        }

        public static implicit operator int(ContainerValue<TEntity, TKey> @object)
        {
            return @object.V;
        }

        public List<string> Values => _cut;

        public bool Restricted
        {
            get => _restricted;
            set => _restricted = value;
        }
    }

    public class BulkValue<TEntity, TField> : Value<TEntity, TField> where TEntity : class
    {
        /// <summary>
        /// All entities edited together. One is the single target used by Save(true) or when Ones
        /// is null.
        /// </summary>
        private readonly List<TEntity> Ones;
        private readonly string _placeholder;
        private readonly bool _required;
        private readonly bool _optional;
        private readonly bool _allowNull;

        /// <summary>
        /// Starts from the value the items share, or from mixedValue when they differ (a null item counts
        /// as holding the default). The name is matched to the entity's property without spaces, a
        /// leading "Selected" or "Is" and plural endings ("Credential Type" is CredentialsType,
        /// SelectedDesktopSize is DesktopSize). When the items differ and usePlaceHolder is set, the name
        /// is shown as the place holder.
        /// </summary>
        public BulkValue(MvxViewModel viewModel, TEntity one, List<TEntity> ones, string propertyName, bool optional,
            bool required = false, bool usePlaceHolder = true, bool allowNull = false, TField mixedValue = default(TField))
            : base(viewModel, propertyName, StartOf(one, ones, propertyName, mixedValue, out _))
        {
            // The base constructor called here leaves One and Property unset, so both are filled
            // in after it.
            One = one;
            Ones = ones;
            Property = FindProperty(one, ones, propertyName);
            _optional = optional;
            _required = required;
            _allowNull = allowNull;
            // StartOf runs a second time only to learn whether the items differed, because the
            // base call discards its out flag.
            StartOf(one, ones, propertyName, mixedValue, out var mixed);
            _placeholder = mixed && usePlaceHolder ? propertyName : null;
        }

        /// <summary>
        /// The field is edited only when its group's switch in the dialog is on (device options, key
        /// file, credentials).
        /// </summary>
        public bool Optional => _optional;

        public string PlaceHolder => _placeholder;

        public bool Required => _required;

        public TField Value
        {
            get => CurrentValue;
            set
            {
                // An empty string while the current value is null keeps null, and a default value
                // restores the start value (unless allowNull), so clearing a field undoes the edit rather than
                // storing a blank.
                CurrentValue = value as string == "" && CurrentValue == null ? CurrentValue : Equals(value, default(TField)) && !_allowNull ? StartValue : value;
                // Raised under Property.Name rather than the name given to Init, so it depends on
                // FindProperty having found a property.
                ViewModel.RaisePropertyChanged(Property.Name);
            }
        }

        public void Save(bool one = false)
        {
            if (!HasChanges) return;
            // Bulk mode writes the same value to each item. Passing one = true writes only to One.
            if (Ones != null && !one)
            {
                foreach (var o in Ones)
                    Property.SetValue(o, CurrentValue);
                return;
            }

            Property.SetValue(One, CurrentValue);
        }

        private static TField StartOf(TEntity one, List<TEntity> ones, string propertyName, TField mixedValue, out bool mixed)
        {
            mixed = false;
            var property = FindProperty(one, ones, propertyName);
            if (property == null)
            {
                return mixedValue;
            }

            // Null items read as default(TField), so a null among items holding the default still
            // counts as shared.
            TField Read(TEntity entity) => entity == null ? default(TField) : (TField)property.GetValue(entity);

            // With no list, the single entity decides. A null entity falls back to mixedValue
            // without setting mixed.
            if (ones == null || ones.Count == 0)
            {
                return one == null ? mixedValue : Read(one);
            }

            var first = Read(ones[0]);
            // Each item is compared with the first using Equals. For example, values 3, 3, 5 set
            // mixed and return mixedValue, while 3, 3, 3 return 3.
            if (ones.Skip(1).All(o => Equals(Read(o), first)))
            {
                return first;
            }

            mixed = true;
            return mixedValue;
        }

        private static PropertyInfo FindProperty(TEntity one, List<TEntity> ones, string propertyName)
        {
            // Searches the runtime type of the first non-null entity, falling back to TEntity when
            // all are null, so properties declared on a derived type can be found.
            var type = one?.GetType() ?? ones?.FirstOrDefault(o => o != null)?.GetType() ?? typeof(TEntity);
            var property = type.GetProperty(propertyName.Replace(" ", ""));
            if (property != null)
            {
                return property;
            }

            string Plain(string name)
            {
                name = name.Replace(" ", "");
                if (name.StartsWith("Selected")) name = name.Substring("Selected".Length);
                else if (name.StartsWith("Is")) name = name.Substring("Is".Length);
                // Removes each 's' that sits directly before a capital letter or at the end. For
                // example, "IsEnabled" becomes "Enabled" and "ItemsCount" becomes "ItemCount".
                // Only one prefix is removed, and "Selected" is checked first.
                return System.Text.RegularExpressions.Regex.Replace(name, "s(?=[A-Z]|$)", "");
            }

            var wanted = Plain(propertyName);
            // Property names are normalized the same way as the wanted name. The first property in
            // GetProperties order with an equal plain name wins.
            return type.GetProperties().FirstOrDefault(p => Plain(p.Name) == wanted);
        }
    }
}
