/*
 * Creates a repository of the requested type through reflection, then binds it to the given
 * storage and copies the storage's CodAz onto it.
 */
using System;
using One.Core.Data;
using One.Repositories;

namespace One.Extensions
{
    public static class OneStorageExtensions
    {
        public static TRepos From<TRepos>(
            this OneStorage storage, params object[] constructorArgs) where TRepos : Repository
        {
            TRepos repository;
            // A null params array, as in From<T>(null), also takes the parameterless constructor
            // path.
            if (constructorArgs == null || constructorArgs.Length == 0)
                repository = (TRepos)Activator.CreateInstance(typeof(TRepos));
            else
                repository = (TRepos)Activator.CreateInstance(typeof(TRepos), constructorArgs);


            repository.CodAz = storage.CodAz;
            repository.Storage = storage;
            return repository;
        }
    }
}
