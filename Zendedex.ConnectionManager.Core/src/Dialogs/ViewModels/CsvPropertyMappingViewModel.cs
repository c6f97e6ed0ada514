/*
 * View models for mapping CSV columns onto a record's properties. Each CsvPropertyMappingViewModel
 * pairs a source property with a chosen CsvColumnViewModel, whose Order is the column index and -1
 * means no column. UpdateSampleValue reads that column's value from the CsvCachedReader, tries to
 * convert it to Type, and sets SampleValue and IsValidationError for display. Of CsvReader, Type
 * and TargetProperty, only TargetProperty raises a change notification, and none of them calls
 * UpdateSampleValue. The caller has to call it again after changing any of them. It clears the
 * sample when the reader or column is missing.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AutoMapper;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Consistency")]
    public class CsvColumnViewModel : MvxViewModel
    {
        public CsvColumnViewModel()
        {
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private int _order;

        /// <summary>
        /// Column position passed to CsvCachedReader.GetColumnValue. A value of -1 marks the
        /// no-column entry, which IsError and UpdateSampleValue treat the same as no selection.
        /// </summary>
        public int Order
        {
            get => _order;
            set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }
    }

    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Consistency")]
    public class CsvPropertyMappingViewModel : MvxViewModel
    {
        public CsvPropertyMappingViewModel()
        {
        }

        private string _sourceProperty;

        public string SourceProperty
        {
            get => _sourceProperty;
            set
            {
                _sourceProperty = value;
                RaisePropertyChanged(() => SourceProperty);
            }
        }

        private string _sourcePropertyDisplayName;

        public string SourcePropertyDisplayName
        {
            get => _sourcePropertyDisplayName;
            set
            {
                _sourcePropertyDisplayName = value;
                RaisePropertyChanged(() => SourcePropertyDisplayName);
            }
        }

        private CsvColumnViewModel _targetProperty;

        public CsvColumnViewModel TargetProperty
        {
            get => _targetProperty;
            set
            {
                _targetProperty = value;
                RaisePropertyChanged(() => TargetProperty);
            }
        }

        private string _sampleValue;

        public string SampleValue
        {
            get => _sampleValue;
            set
            {
                _sampleValue = value;
                RaisePropertyChanged(() => SampleValue);
            }
        }

        private bool _isRequired;

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;
                RaisePropertyChanged(() => IsRequired);
            }
        }

        private bool _isValidationError;

        public bool IsValidationError
        {
            get => _isValidationError;
            set
            {
                _isValidationError = value;
                RaisePropertyChanged(() => IsValidationError);
            }
        }

        /// <summary>
        /// Computed on each read rather than stored. It is true only for a required property left
        /// without a real column, for example IsRequired with TargetProperty.Order of -1.
        /// </summary>
        public bool IsError => IsRequired && (TargetProperty == null || TargetProperty.Order == -1);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CsvCachedReader _csvReader;

        public CsvCachedReader CsvReader
        {
            get => _csvReader;
            set => _csvReader = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IMapper _mapper;

        public IMapper Mapper
        {
            get => _mapper;
            set => _mapper = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type _type;

        public Type Type
        {
            get => _type;
            set => _type = value;
        }

        internal void UpdateSampleValue()
        {
            // Cleared first so an error from the previous column never survives the early returns
            // below.
            IsValidationError = false;
            if (CsvReader == null || TargetProperty == null ||
                TargetProperty.Order == -1)
            {
                SampleValue = null;
                return;
            }

            // The value comes from the reader for the column index held in Order.
            SampleValue = CsvReader.GetColumnValue(TargetProperty.Order);

            // Without a target type, the raw column text is shown and no validation happens.
            if (Type == null)
            {
                return;
            }

            object converted = null;
            // A failed conversion flags an error only when there is text or the property is
            // required. So if an empty cell fails to convert for an optional property, no error is
            // shown.
            IsValidationError = !SampleValue.Convert(Type, true, out converted) &&
                                (SampleValue.Length > 0 || IsRequired);

            // When the conversion yields a string, it replaces the raw cell so the preview shows
            // the converted form.
            if (converted is string)
            {
                SampleValue = converted as string;
            }
        }
    }
}
