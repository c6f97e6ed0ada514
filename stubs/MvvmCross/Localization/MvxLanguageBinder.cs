// Stand-in for MvvmCross 6.4 (not served by any registry): text lookup through the registered text provider.
using System;
using MvvmCross.Base;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);

        string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs);

        bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name);

        bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name, params object[] formatArgs);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);

        string GetText(string entryKey, params object[] args);
    }

    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;
        private IMvxTextProvider _cachedTextProvider;

        public MvxLanguageBinder(Type owningObject)
            : this(owningObject.Namespace, owningObject.Name)
        {
        }

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        // Resolved on first use, so the text provider may be registered after the binder is made.
        protected IMvxTextProvider TextProvider
        {
            get
            {
                if (_cachedTextProvider != null)
                    return _cachedTextProvider;

                IMvxTextProvider textProvider = null;
                // A missing provider throws InvalidOperationException in this stub, where
                // MvvmCross throws its own MvxException with the same message.
                if (Mvx.IoCProvider == null || !Mvx.IoCProvider.TryResolve(out textProvider))
                    throw new InvalidOperationException("Missing text provider - please initialize IoC with a suitable IMvxTextProvider");
                _cachedTextProvider = textProvider;
                return _cachedTextProvider;
            }
        }

        public virtual string GetText(string entryKey)
        {
            return GetText(_namespaceName, _typeName, entryKey);
        }

        public virtual string GetText(string entryKey, params object[] args)
        {
            return GetText(_namespaceName, _typeName, entryKey, args);
        }

        protected virtual string GetText(string namespaceKey, string typeKey, string entryKey)
        {
            return TextProvider.GetText(namespaceKey, typeKey, entryKey);
        }

        protected virtual string GetText(string namespaceKey, string typeKey, string entryKey, params object[] args)
        {
            var format = GetText(namespaceKey, typeKey, entryKey);
            return string.Format(format, args);
        }
    }
}
