/*
 * Keeps an in-memory index of secret folders: a flat map from folder id to folder, and a table
 * from each parent id (or the root id when ParentFolderId is null) to that parent's direct
 * children. Add, UpdateIndex and Remove keep the two maps in step, while GetChildren reads one
 * level of the table and GetDescendants walks it depth-first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zendedex.ConnectionManager.Common.Models;

namespace Mappings
{
    internal sealed class SecretFolderCache
    {
        /// <summary>
        /// Every cached folder by id; Remove only clears a table entry for ids it actually removes
        /// from here.
        /// </summary>
        private readonly ConcurrentDictionary<string, SecretFolder> _rootsFlatten =
            new ConcurrentDictionary<string, SecretFolder>();

        /// <summary>
        /// Parent id to a map of child id and child folder; every added folder also gets its own
        /// entry here, empty until children arrive.
        /// </summary>
        private readonly
            ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>> _parentToChildrenConversionTable =
                new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();


        #region Public Methods
        public void Add(SecretFolder folder)
        {
            // An existing child map is kept, so re-adding a folder does not drop children already
            // indexed under it.
            AddParentChildIfNotExist(folder);
            _rootsFlatten[folder.Id] = folder;
            AddBasedOnParent(folder);
        }

        /// <summary>
        /// Replaces the stored object in the flat map, and in the child map of the parent named by
        /// the folder's current ParentFolderId only if that parent already has an entry.
        /// </summary>
        public void UpdateIndex(SecretFolder folder)
        {
            _rootsFlatten[folder.Id] = folder;

            if (_parentToChildrenConversionTable
                .TryGetValue(folder.ParentFolderId ?? SecretFolderConstants.RootFolderId,
                    out ConcurrentDictionary<string, SecretFolder> folders))
            {
                folders[folder.Id] = folder;
            }
        }

        public SecretFolder Get(string id)
        {
            if (_rootsFlatten.TryGetValue(id, out SecretFolder folder))
            {
                return folder;
            }

            // Unknown ids throw; TryGet is the non-throwing lookup.
            throw new Exception("Not exist");
        }

        public bool TryGet(string id, out SecretFolder folder)
        {
            return _rootsFlatten.TryGetValue(id, out folder);
        }

        public void Remove(SecretFolder folder)
        {
            // Detaching from the parent first keeps GetChildren of that parent from returning the
            // removed folder.
            var parentId = folder.ParentFolderId ?? SecretFolderConstants.RootFolderId;

            if (_parentToChildrenConversionTable.TryGetValue(parentId, out var parents))
            {
                var result = parents.TryRemove(folder.Id, out _);
            }

            // Collects the whole subtree depth-first; backup gets each child twice (when found and
            // when popped), e.g. removing A with child B gives backup A, B, B, and the second B
            // just fails TryRemove.
            var stack = new Stack<string>();
            stack.Push(folder.Id);

            var backup = new Stack<string>();

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                backup.Push(current);

                if (_parentToChildrenConversionTable.TryGetValue(current, out var childToParent))
                {
                    childToParent.Keys.ToList().ForEach((n) =>
                    {
                        stack.Push(n);
                        backup.Push(n);
                    });
                }
            }

            while (backup.Count > 0)
            {
                var top = backup.Pop();

                // Popping backup removes the deepest ids first, so each folder's table entry goes
                // with it.
                if (_rootsFlatten.TryRemove(top, out _))
                {
                    var result = _parentToChildrenConversionTable.TryRemove(top, out _);
                }
            }
        }

        public List<SecretFolder> GetChildren(SecretFolder parentFolder)
        {
            // A null parent means the root level.
            if (_parentToChildrenConversionTable.TryGetValue(parentFolder?.Id ?? SecretFolderConstants.RootFolderId, out var dict))
            {
                return dict.Values.ToList();
            }

            return new List<SecretFolder>();
        }


        public List<SecretFolder> GetDescendants(SecretFolder parentFolder)
        {
            if (parentFolder == null)
            {
                // A null parent returns every cached folder, not only those reachable from the
                // root entry.
                return _rootsFlatten.Values.ToList();
            }

            var result = new List<SecretFolder>();

            var stack = new Stack<string>();
            stack.Push(parentFolder.Id);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                if (_parentToChildrenConversionTable.TryGetValue(current,
                    out ConcurrentDictionary<string, SecretFolder> folders))
                {
                    // ToList takes a snapshot before iterating; results come in stack order and
                    // exclude parentFolder itself.
                    folders.Values.ToList().ForEach((node) =>
                    {
                        stack.Push(node.Id);
                        result.Add(node);
                    });
                }
            }

            return result;
        }
        #endregion

        #region Helper Methods
        private void AddBasedOnParent(SecretFolder folder)
        {
            ConcurrentDictionary<string, SecretFolder> parents = null;
            var keyParentFolder = folder.ParentFolderId ?? SecretFolderConstants.RootFolderId;

            if (!_parentToChildrenConversionTable
                .TryGetValue(keyParentFolder, out parents))
            {
                // Creating the parent's map on demand lets a child be indexed before its parent is
                // added.
                _parentToChildrenConversionTable[keyParentFolder] = parents = new ConcurrentDictionary<string, SecretFolder>();
            }

            parents[folder.Id] = folder;
        }

        private void AddParentChildIfNotExist(SecretFolder folder)
        {
            if (!_parentToChildrenConversionTable.ContainsKey(folder.Id))
            {
                //Create Parents List cause it has no children
                _parentToChildrenConversionTable[folder.Id] =
                    new ConcurrentDictionary<string, SecretFolder>();
            }
        }
        #endregion
    }
}
