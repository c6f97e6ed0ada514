// Stand-in for MvvmCross 6.4 (not served by any registry): the presenter that finds the view of a request, reads
// its presentation attribute (or a default one) and runs the show or close action registered for that attribute type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Presenters
{
    public class MvxPresentationAttributeAction
    {
        public Func<Type, IMvxPresentationAttribute, MvxViewModelRequest, Task<bool>> ShowAction { get; set; }

        public Func<IMvxViewModel, IMvxPresentationAttribute, Task<bool>> CloseAction { get; set; }
    }

    public abstract class MvxViewPresenter : IMvxViewPresenter
    {
        private readonly Dictionary<Type, Func<MvxPresentationHint, Task<bool>>> _presentationHintHandlers =
            new Dictionary<Type, Func<MvxPresentationHint, Task<bool>>>();

        public abstract Task<bool> Show(MvxViewModelRequest request);

        public abstract Task<bool> Close(IMvxViewModel toClose);

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint != null && _presentationHintHandlers.TryGetValue(hint.GetType(), out var handler))
                return handler(hint);
            return Task.FromResult(false);
        }

        public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
        {
            _presentationHintHandlers[typeof(THint)] = hint => action((THint)hint);
        }
    }

    public interface IMvxAttributeViewPresenter : IMvxViewPresenter
    {
        IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary { get; }

        void RegisterAttributeTypes();
    }

    public abstract class MvxAttributeViewPresenter : MvxViewPresenter, IMvxAttributeViewPresenter
    {
        private IDictionary<Type, MvxPresentationAttributeAction> _attributeTypesActionsDictionary;
        private IMvxViewsContainer _viewsContainer;

        protected IMvxViewsContainer ViewsContainer => _viewsContainer ?? (_viewsContainer = Mvx.IoCProvider.Resolve<IMvxViewsContainer>());

        // Filled on first use by RegisterAttributeTypes (which may itself read this property).
        public virtual IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary
        {
            get
            {
                if (_attributeTypesActionsDictionary == null)
                {
                    _attributeTypesActionsDictionary = new Dictionary<Type, MvxPresentationAttributeAction>();
                    RegisterAttributeTypes();
                }

                return _attributeTypesActionsDictionary;
            }
        }

        public abstract void RegisterAttributeTypes();

        public abstract MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType);

        /// <summary>
        /// This stub goes straight to the view's class attribute and then to the default, whereas
        /// MvvmCross first lets a view that implements IMvxOverridePresentationAttribute supply its
        /// own attribute.
        /// </summary>
        public virtual MvxBasePresentationAttribute GetPresentationAttribute(MvxViewModelRequest request)
        {
            var viewType = ViewsContainer.GetViewType(request.ViewModelType);
            var attribute = viewType.GetCustomAttributes(typeof(MvxBasePresentationAttribute), true)
                .OfType<MvxBasePresentationAttribute>()
                .FirstOrDefault() ?? CreatePresentationAttribute(request.ViewModelType, viewType);

            attribute.ViewType = attribute.ViewType ?? viewType;
            return attribute;
        }

        public override Task<bool> Show(MvxViewModelRequest request)
        {
            var action = GetPresentationAttributeAction(request, out var attribute);
            return action.ShowAction.Invoke(attribute.ViewType, attribute, request);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            var action = GetPresentationAttributeAction(new MvxViewModelInstanceRequest(viewModel), out var attribute);
            return action.CloseAction.Invoke(viewModel, attribute);
        }

        protected virtual MvxPresentationAttributeAction GetPresentationAttributeAction(MvxViewModelRequest request, out IMvxPresentationAttribute attribute)
        {
            var presentationAttribute = GetPresentationAttribute(request);
            presentationAttribute.ViewModelType = request.ViewModelType;
            attribute = presentationAttribute;

            if (AttributeTypesToActionsDictionary.TryGetValue(presentationAttribute.GetType(), out var action))
            {
                if (action.ShowAction == null)
                    throw new NullReferenceException($"attributeAction.ShowAction is null for attribute: {presentationAttribute.GetType().Name}");
                if (action.CloseAction == null)
                    throw new NullReferenceException($"attributeAction.CloseAction is null for attribute: {presentationAttribute.GetType().Name}");
                return action;
            }

            throw new KeyNotFoundException($"The type {presentationAttribute.GetType().Name} is not configured in the presenter dictionary");
        }
    }
}
