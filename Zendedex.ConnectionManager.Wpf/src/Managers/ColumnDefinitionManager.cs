/*
 * Builds and persists, for each secrets grid view, the list of available columns with each
 * column's selection, width and display order. LoadColumnSettings either rebuilds the per-view
 * lists from the JSON held in the application settings, or builds defaults from the metadata
 * provider's per-view column sets. It caches two linked models in fields: one the views bind to,
 * and one that serializes only the selected columns. SaveColumnDefinitionSettings replaces one
 * view's entries in both models and writes the whole serialized model back, queuing each write
 * behind the previous one. It does nothing until a load has built the cached model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Properties;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    /// <summary>
    /// Keeps per-view column state in memory between calls, so a single instance is expected to
    /// serve both loading and saving.
    /// </summary>
    public class ColumnDefinitionManager : IColumnDefinitionManager
    {
        private readonly ISecretsGridMetadataProvider secretsGridMetadataProvider;
        /// <summary>
        /// Display model with one list per view. Once it is set, later loads with a non-blank
        /// stored string reuse it and do not parse the settings again.
        /// </summary>
        private ColumnDefinitionSettings columnDefinitionSettings;
        /// <summary>
        /// Serializable model written to settings; it holds only selected columns, by name, width
        /// and display index.
        /// </summary>
        private ColumnSettingsToSave columnSettingsToSave;
        private readonly IMvxJsonConverter jsonConverter;
        /// <summary>
        /// Guards the read-and-replace of pendingSave so that two concurrent saves cannot chain
        /// onto the same predecessor.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>
        /// Tail of the save chain. It starts completed so that the first save runs at once.
        /// </summary>
        private Task pendingSave = Task.CompletedTask;

        public ColumnDefinitionManager()
        {
            // Resolved from the MvvmCross container, so the provider must be registered before
            // this manager is constructed.
            secretsGridMetadataProvider = MvvmCross.Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>();
            jsonConverter = new MvvmCross.Plugin.Json.MvxJsonConverter();
        }
        
        public MvxObservableCollection<ColumnDefinitionFilter> LoadColumnSettings(string viewName)
        {
            var columns = new MvxObservableCollection<ColumnDefinitionFilter>();

            // Stays true when the stored string is blank, so defaults are rebuilt on every such
            // call, replacing any cached model.
            var returnDefaults = true;
            var settings = Settings.Default.ColumnSettings;
            if (!string.IsNullOrWhiteSpace(settings))
            {
                try
                {
                    // Parsing and overlaying happen only on the first load; later calls fall
                    // straight through to the null checks and return cached lists.
                    if (columnDefinitionSettings == null)
                    {
                        columnSettingsToSave = jsonConverter.DeserializeObject<ColumnSettingsToSave>(settings);

                        columnDefinitionSettings = new ColumnDefinitionSettings();
                        columnDefinitionSettings.LocalStorageColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                        columnDefinitionSettings.SharedWithMeColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                        columnDefinitionSettings.FavoritesColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                        columnDefinitionSettings.SecretServerColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                        columnDefinitionSettings.RootColumns = new MvxObservableCollection<ColumnDefinitionFilter>();

                        // Each known column gets an unselected entry in four of the lists, each
                        // with its own Column instance, so a width change in one view does not
                        // touch the others.
                        secretsGridMetadataProvider.AllColumns.ToList().ForEach(c =>
                        {
                            columnDefinitionSettings.LocalStorageColumns.Add(new ColumnDefinitionFilter
                            {
                                IsSelected = false, ColumnDefinition = new Column(c)
                            });

                            columnDefinitionSettings.SecretServerColumns.Add(new ColumnDefinitionFilter
                            {
                                IsSelected = false, ColumnDefinition = new Column(c)
                            });

                            columnDefinitionSettings.FavoritesColumns.Add(new ColumnDefinitionFilter
                            {
                                IsSelected = false, ColumnDefinition = new Column(c)
                            });

                            columnDefinitionSettings.SharedWithMeColumns.Add(new ColumnDefinitionFilter
                            {
                                IsSelected = false, ColumnDefinition = new Column(c)
                            });
                        });

                        // The root list starts with only the first known column, already selected.
                        // An empty AllColumns throws here, which the catch turns into the default
                        // path.
                        columnDefinitionSettings.RootColumns.Add(new ColumnDefinitionFilter
                        {
                            IsSelected = true,
                            ColumnDefinition = new Column(secretsGridMetadataProvider.AllColumns[0])
                        });


                        // Saved entries are matched to known columns by UnequalName. Saved names
                        // with no match are ignored, and if a name is saved twice the later
                        // entry's width and index win.
                        foreach (var col in columnSettingsToSave.LocalStorageColumns)
                        {
                            var existingColumn = columnDefinitionSettings.LocalStorageColumns.Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault();
                            if (existingColumn != null)
                            {
                                existingColumn.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                                existingColumn.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                                existingColumn.IsSelected = true;
                            }
                        }

                        foreach (var col in columnSettingsToSave.SecretServerColumns)
                        {
                            var existingColumn = columnDefinitionSettings.SecretServerColumns.Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault();
                            if (existingColumn != null)
                            {
                                existingColumn.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                                existingColumn.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                                existingColumn.IsSelected = true;
                            }
                        }

                        foreach (var col in columnSettingsToSave.FavoritesColumns)
                        {
                            var existingColumn = columnDefinitionSettings.FavoritesColumns.Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault();
                            if (existingColumn != null)
                            {
                                existingColumn.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                                existingColumn.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                                existingColumn.IsSelected = true;
                            }
                        }

                        foreach (var col in columnSettingsToSave.SharedWithMeColumns)
                        {
                            var existingColumn = columnDefinitionSettings.SharedWithMeColumns.Where(c => c.ColumnDefinition.UnequalName == col.UnequalName).FirstOrDefault();
                            if (existingColumn != null)
                            {
                                existingColumn.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                                existingColumn.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                                existingColumn.IsSelected = true;
                            }
                        }

                        foreach (var col in columnSettingsToSave.RootColumns)
                        {
                            // For every saved root entry this looks up the entry named FolderPath,
                            // whatever the saved name is, and applies only the saved width; the
                            // display index is not restored.
                            var existingColumn = columnDefinitionSettings.RootColumns.Where(c => c.ColumnDefinition.UnequalName == Strings.ColumnDefinitions.FolderPath).FirstOrDefault();
                            if (existingColumn != null)
                            {
                                existingColumn.ColumnDefinition.DefaultColumnWidth = col.DefaultColumnWidth;
                                existingColumn.IsSelected = true;
                            }
                        }
                    }

                    // A fresh build sets all five lists, so this normally yields false. Only a
                    // cached model with a null list sends the call back to defaults.
                    if (columnDefinitionSettings.FavoritesColumns == null ||
                        columnDefinitionSettings.LocalStorageColumns == null ||
                        columnDefinitionSettings.SecretServerColumns == null ||
                        columnDefinitionSettings.SharedWithMeColumns == null ||
                        columnDefinitionSettings.RootColumns == null                        
                        ) {
                        returnDefaults = true;
                    }
                    else {
                        returnDefaults = false;
                    }
                }
                catch
                {
                    // Any failure while parsing or overlaying discards the partial result and
                    // rebuilds defaults; the stored string stays as it is until the next save.
                    returnDefaults = true;
                }
            }

            if (returnDefaults)
            {
                columnSettingsToSave = new ColumnSettingsToSave();

                columnDefinitionSettings = new ColumnDefinitionSettings();
                columnDefinitionSettings.LocalStorageColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                columnDefinitionSettings.SharedWithMeColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                columnDefinitionSettings.FavoritesColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                columnDefinitionSettings.SecretServerColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                columnDefinitionSettings.RootColumns = new MvxObservableCollection<ColumnDefinitionFilter>();
                // Separate counters give each entry a DisplayIndex equal to its position in
                // AllColumns within that list. Root entries get none.
                var lsCount = 0;
                var gridCount = 0;
                var serverCount = 0;
                var sharedCount = 0;

                foreach (var columnDefinition in secretsGridMetadataProvider.AllColumns)
                {
                    // Example: with AllColumns A, B, C and LocalSecretsColumns holding only B, the
                    // local list becomes A (index 0, unselected), B (index 1, selected, built from
                    // the local metadata) and C (index 2, unselected).
                    var showInLocal = secretsGridMetadataProvider.LocalSecretsColumns.Count(c => c.UnequalName == columnDefinition.UnequalName) > 0;
                    var localColumn = secretsGridMetadataProvider.LocalSecretsColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                    var showInFavorites = secretsGridMetadataProvider.FavoriteSecretsColumns.Count(c => c.UnequalName == columnDefinition.UnequalName) > 0;
                    var favoritesColumn = secretsGridMetadataProvider.FavoriteSecretsColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                    var showInSecretServer = secretsGridMetadataProvider.SecretServerSecretsColumns.Count(c => c.UnequalName == columnDefinition.UnequalName) > 0;
                    var secretServerColumn = secretsGridMetadataProvider.SecretServerSecretsColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                    var showInRoot = secretsGridMetadataProvider.RootColumns.Count(c => c.UnequalName == columnDefinition.UnequalName) > 0;
                    var rootColumn = secretsGridMetadataProvider.RootColumns.Where(c => c.UnequalName == columnDefinition.UnequalName).FirstOrDefault();

                    columnDefinitionSettings.LocalStorageColumns.Add(new ColumnDefinitionFilter { IsSelected = showInLocal, ColumnDefinition = new Column(localColumn??columnDefinition, lsCount++) });
                    columnDefinitionSettings.FavoritesColumns.Add(new ColumnDefinitionFilter { IsSelected = showInFavorites, ColumnDefinition = new Column(favoritesColumn??columnDefinition, gridCount++) });
                    columnDefinitionSettings.SecretServerColumns.Add(new ColumnDefinitionFilter { IsSelected = showInSecretServer, ColumnDefinition = new Column(secretServerColumn ?? columnDefinition, serverCount++) });
                    // Shared-with-me entries take their selection and metadata from the favorites
                    // column set, with their own index counter.
                    columnDefinitionSettings.SharedWithMeColumns.Add(new ColumnDefinitionFilter { IsSelected = showInFavorites, ColumnDefinition = new Column(favoritesColumn?? columnDefinition, sharedCount++) });
                    columnDefinitionSettings.RootColumns.Add(new ColumnDefinitionFilter { IsSelected = showInRoot, ColumnDefinition = new Column(rootColumn ?? columnDefinition) });
                }                

                // Only selected entries are kept, with name and width; DisplayIndex is not set in
                // these default records.
                columnSettingsToSave.LocalStorageColumns = new List<ColumnToSave>(columnDefinitionSettings.LocalStorageColumns.Where(c => c.IsSelected).Select(c => new ColumnToSave { DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName}));
                columnSettingsToSave.FavoritesColumns = new List<ColumnToSave>(columnDefinitionSettings.FavoritesColumns.Where(c => c.IsSelected).Select(c => new ColumnToSave { DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName}));
                columnSettingsToSave.SharedWithMeColumns = new List<ColumnToSave>(columnDefinitionSettings.SharedWithMeColumns.Where(c => c.IsSelected).Select(c => new ColumnToSave { DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName}));
                columnSettingsToSave.SecretServerColumns = new List<ColumnToSave>(columnDefinitionSettings.SecretServerColumns.Where(c => c.IsSelected).Select(c => new ColumnToSave { DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName}));
                columnSettingsToSave.RootColumns = new List<ColumnToSave>(columnDefinitionSettings.RootColumns.Where(c => c.IsSelected).Select(c => new ColumnToSave { DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName}));
            }

            // Returns the cached collection itself, so a caller's edits to its items change the
            // cached model directly. FavoritesListName maps to the local-storage list and
            // MyFavoritesListName to the favorites list. Any other name returns a new empty
            // collection that is not cached.
            switch (viewName)
            {
                case Constants.TransitionNames.FavoritesListName:
                    return columns = columnDefinitionSettings.LocalStorageColumns;
                case Constants.TransitionNames.SecretServerListName:
                    return columns = columnDefinitionSettings.SecretServerColumns;
                case Constants.TransitionNames.SharedWithMeListName:
                    return columns = columnDefinitionSettings.SharedWithMeColumns;
                case Constants.TransitionNames.MyFavoritesListName:
                    return columns = columnDefinitionSettings.FavoritesColumns;
                case Constants.TransitionNames.RootListName:
                    return columns = columnDefinitionSettings.RootColumns;
            }

            return columns;
        }

        /// <summary>
        /// The method returns to its caller at the await, and the settings write runs later on the
        /// thread pool.
        /// </summary>
        public async void SaveColumnDefinitionSettings(string viewName, MvxObservableCollection<ColumnDefinitionFilter> columnsCollection)
        {
            // A save before any load, or with a blank view name, is silently skipped.
            if(columnDefinitionSettings != null && !string.IsNullOrWhiteSpace(viewName))
            {
                // The selected entries are read into new ColumnToSave records on the caller's
                // thread before queuing, so the values written are those present at call time.
                var collectionToSave = new List<ColumnToSave>(columnsCollection.Where(c => c.IsSelected).Select(c => new ColumnToSave { DefaultColumnWidth = c.ColumnDefinition.DefaultColumnWidth, UnequalName = c.ColumnDefinition.UnequalName, DisplayIndex = c.ColumnDefinition.DisplayIndex}));

                Task saveTask;
                lock (saveLock)
                {
                    // ContinueWith runs after the previous save whether that save completed or
                    // faulted, so writes happen one at a time in call order.
                    saveTask = pendingSave = pendingSave.ContinueWith(_ => {
                    // A view name that matches no case changes nothing, but the model is still
                    // serialized and saved.
                    switch (viewName)
                    {
                        case Constants.TransitionNames.FavoritesListName:
                            // The view's live collection is stored as the cached list, so the next
                            // load for this view returns that same instance.
                            columnDefinitionSettings.LocalStorageColumns = columnsCollection;
                            columnSettingsToSave.LocalStorageColumns = collectionToSave;
                            break;
                        case Constants.TransitionNames.SecretServerListName:
                            columnDefinitionSettings.SecretServerColumns = columnsCollection;
                            columnSettingsToSave.SecretServerColumns = collectionToSave;
                            break;
                        case Constants.TransitionNames.SharedWithMeListName:
                            columnDefinitionSettings.SharedWithMeColumns = columnsCollection;
                            columnSettingsToSave.SharedWithMeColumns = collectionToSave;
                            break;
                        case Constants.TransitionNames.MyFavoritesListName:
                            columnDefinitionSettings.FavoritesColumns = columnsCollection;
                            columnSettingsToSave.FavoritesColumns = collectionToSave;
                            break;
                        case Constants.TransitionNames.RootListName:
                            columnDefinitionSettings.RootColumns = columnsCollection;
                            columnSettingsToSave.RootColumns = collectionToSave;
                            break;
                    }

                    // The whole model is serialized, so each save also rewrites every other view's
                    // last known state.
                    var configJson = jsonConverter.SerializeObject(columnSettingsToSave);
                    Settings.Default.ColumnSettings = configJson;
                    // Settings.Default.Save writes the value to the user's application settings
                    // store; without it the change would last only for this run.
                    Settings.Default.Save();
                    }, TaskScheduler.Default);
                }

                // Awaits only this call's queued write, so an exception thrown during the write
                // surfaces here.
                await saveTask;
            }
        }
    }
}
