/*
 * Declares a contract that pairs a map from objects to path strings with a method to run once
 * deserializing finishes.
 */
using System.Collections.Generic;

namespace CalvoNex {
    public interface IApexSerializable {
        Dictionary<object, string> objectAssetPathMap { get; set; }
        void OnDeserializeFinished();
    }
}
