// Stand-in for MvvmCross 6.4 (not served by any registry): the fluent binding set,
// view.CreateBindingSet<TView, TViewModel>().Bind(target).For(t => t.P).To(vm => vm.Q).OneWay(); set.Apply().
// Apply registers each binding in the owner's binding context, which gives it the view model as data context.
// The description also has Bind and Apply (forwarding to its set), so a whole set can be one chained statement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }
    }

    public interface IMvxApplicable
    {
        void Apply();
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> : IMvxApplicable, IDisposable
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _bindingContextOwner;
        private readonly List<IMvxBindingDescription> _descriptions = new List<IMvxBindingDescription>();

        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            _bindingContextOwner = bindingContextOwner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(this, _descriptions.Add, childTarget);
            _descriptions.Add(description);
            return description;
        }

        public virtual void Apply()
        {
            var context = _bindingContextOwner.BindingContext;
            foreach (var description in _descriptions)
            {
                var binding = description.CreateBinding();
                context.RegisterBinding(description.Target, binding);
                binding.DataContext = context.DataContext;
            }

            _descriptions.Clear();
        }

        public void Dispose()
        {
            _descriptions.Clear();
        }
    }

    public interface IMvxBindingDescription
    {
        object Target { get; }

        IMvxUpdateableBinding CreateBinding();
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxBindingDescription
        where TTarget : class
    {
        private readonly IMvxApplicable _set;
        private readonly Action<IMvxBindingDescription> _addToSet;
        private IEnumerable<string> _targetPath;
        private IEnumerable<string> _sourcePath = new string[0];
        private MvxBindingMode _mode = MvxBindingMode.Default;

        internal MvxFluentBindingDescription(IMvxApplicable set, Action<IMvxBindingDescription> addToSet, TTarget target)
        {
            _set = set;
            _addToSet = addToSet;
            Target = target;
        }

        public object Target { get; }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath)
        {
            _targetPath = MvxPropertyPath.From(targetPropertyPath);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath)
        {
            _sourcePath = MvxPropertyPath.From(sourcePropertyPath);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay()
        {
            _mode = MvxBindingMode.OneWay;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay()
        {
            _mode = MvxBindingMode.TwoWay;
            return this;
        }

        /// <summary>Starts the next binding of the same set.</summary>
        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(_set, _addToSet, childTarget);
            _addToSet(description);
            return description;
        }

        /// <summary>Applies the whole set.</summary>
        public void Apply()
        {
            _set.Apply();
        }

        public IMvxUpdateableBinding CreateBinding()
        {
            // A binding with no For throws here, unlike MvvmCross, which falls back to the default
            // binding property registered for the target's type.
            if (_targetPath == null)
                throw new InvalidOperationException("No target property given (For) for the binding of " + typeof(TTarget).Name);
            return new MvxPropertyBinding(Target, _targetPath, _sourcePath, _mode);
        }
    }

    internal static class MvxPropertyPath
    {
        // x => x.A.B (boxed or not) gives "A", "B"; x => x gives no step.
        public static string[] From(LambdaExpression expression)
        {
            var steps = new List<string>();
            var body = expression.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;

            while (body is MemberExpression member)
            {
                steps.Add(member.Member.Name);
                body = member.Expression;
            }

            // Indexer steps such as vm => vm.Items[0] throw here, while MvvmCross also parses
            // indexed paths.
            if (!(body is ParameterExpression))
                throw new ArgumentException("Only property or field paths can be bound: " + expression, nameof(expression));

            steps.Reverse();
            return steps.ToArray();
        }
    }
}
