/*
 * Sets up the MvvmCross text provider builder with the "Resources" namespace, "en" as the default
 * and the JSON provider. It also supplies the list of resource files to load. That list comes from
 * reflection over creatable types in this assembly, filtered by name and base type, plus fixed
 * groups. Each entry uses the same string as its key and its file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Plugin.JsonLocalization;

namespace Zendedex.ConnectionManager.Core.Localization
{
	public partial class TextProviderBuilder : MvxTextProviderBuilder
    {
        public TextProviderBuilder() : base("Resources","en", new JsonDictionaryTextProvider(true))
        {
        }

		protected override IDictionary<string, string> ResourceFiles
		{
			get
			{
				// Because && binds tighter than ||, the DummyRequest subclass check applies only
				// to the dialog-suffix branch. ToDictionary throws ArgumentException if two
				// matching types in different namespaces share a Name.
				var viewModels = GetType()
					.GetTypeInfo()
					.Assembly
					.CreatableTypes()
					.Where(c =>
						c.Name.EndsWith(ZendedexViewModelSuffix) ||
						c.Name.EndsWith(ZendedexDialogViewModelSuffix) && c.IsSubclassOf(typeof(ViewModels.ViewModelBase<Dialogs.Interactions.DummyRequest>)) ||
						c.Name == nameof(Dialogs.ViewModels.DialogWithValidationViewModelBase<object, object>) ||
						c.Name == nameof(ViewModels.Navigation.RepositoryEntityViewModel)
					)
					.ToDictionary(c =>
						c.Name,
						c => c.Name
					);

				// Indexer assignment overwrites rather than throws if a found type already has one
				// of these names.
				viewModels["Validations"] = "Validations";
				viewModels["Enums"] = "Enums";
				viewModels["ErrorMessages"] = "ErrorMessages";
				viewModels["Strings"] = "Strings";

				// Groups read by name elsewhere: the core's managers and profiles, the WPF views and converters.
				foreach (var group in new[] { "Localization", "LocalRepositoryContentManager", "SecretWithRequiredCommentView", "UnlockReasonFieldName", "ConnectedFrom",
					"ExplorerView", "SessionToolbarServiceProvider.TabHintTitle", "it_seems_you_are_running_in_fullscreen_mode", "Translations", "Status", "TrayIcon_newConnection" })
					viewModels[group] = group;

				// The dictionary is rebuilt by reflection on every read of this property.
				return viewModels;
			}
		}

		/// <summary>
		/// Walks up the base types, comparing generic definitions, and stops at object or null. For
		/// example, a class deriving from DialogViewModelBase&lt;string, bool&gt; matches
		/// typeof(DialogViewModelBase&lt;,&gt;).
		/// </summary>
		private bool IsSubclassOfGenericType(Type genericType, Type type)
		{
			while (type != null && type != typeof(object))
			{
				var current = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
				if (genericType == current)
					return true;

				type = type.BaseType;
			}

			return false;
		}
	}	
}
