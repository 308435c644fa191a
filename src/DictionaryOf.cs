/*
 * A string-keyed dictionary of disposable values, filled at construction with one factory-made
 * value per loop key and/or per input key from the temperature controller configuration, and
 * disposed as a whole. Any value that implements IRequiresKey is given its key before it is added.
 */
using System;
using System.Collections.Generic;

namespace PrisaDex
{
    public class DictionaryOf<T> : Dictionary<string, T>, IDisposable where T : IDisposable
    {
        private readonly Func<T> factory;

        private bool disposed;

        protected DictionaryOf(
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            Func<T> factory,
            bool createLoopKeyValuePairs,
            bool createInputKeyValuePairs)
        {
            TemperatureControllerConfiguration = temperatureControllerConfiguration;
            this.factory = factory;
            // Loops are added before inputs; with both flags set, a key present in both Loops and
            // Inputs makes Add throw.
            if (createLoopKeyValuePairs)
            {
                CreateLoopKeyValuePairs();
            }

            if (createInputKeyValuePairs)
            {
                CreateInputKeyValuePairs();
            }
        }

        protected ITemperatureControllerConfiguration TemperatureControllerConfiguration { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Only a disposing call disposes the values and sets the flag, so a call with false
            // leaves a later Dispose() still able to release them.
            if (disposing)
            {
                foreach (var item in this)
                {
                    item.Value.Dispose();
                }

                disposed = true;
            }
        }

        private void CreateLoopKeyValuePairs()
        {
            foreach (var loop in TemperatureControllerConfiguration.Loops)
            {
                AddKeyValuePair(loop.Key);
            }
        }

        private void CreateInputKeyValuePairs()
        {
            foreach (var input in TemperatureControllerConfiguration.Inputs)
            {
                AddKeyValuePair(input.Key);
            }
        }

        private void AddKeyValuePair(string key)
        {
            // The factory runs once per key, so each key gets its own instance.
            var value = factory();
            if (value is IRequiresKey valueToSetKey)
            {
                valueToSetKey.SetKey(key);
            }

            Add(key, value);
        }
    }
}
