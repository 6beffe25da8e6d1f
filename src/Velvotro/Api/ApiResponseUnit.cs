/*
 * Holds one JSON object as name-to-text entries and turns entries into typed values the first time
 * they are asked for. Entries arrive through AddStringModel from ApiJsonConverter. The protected
 * getters check the object cache first; otherwise they parse the stored text, cache the result
 * with AddObjectModel and return it, so each entry is parsed at most once per instance. A missing
 * name yields null or default instead of throwing, while parse and conversion errors reach the
 * caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvotro.Api
{
    [JsonObject]
    public abstract class ApiResponseUnit
    {
        readonly Dictionary<string, string> _stringModels;
        /// <summary>
        /// Parsed values by name. A hit here takes precedence over the text, so once a getter has
        /// cached a value, a later AddStringModel under the same name does not change what that
        /// getter returns.
        /// </summary>
        readonly Dictionary<string, object> _objectModels;

        public ApiResponseUnit()
        {
            _stringModels = new Dictionary<string, string>();
            _objectModels = new Dictionary<string, object>();
        }

        public void AddStringModel(string name, string stringModel)
        {
            _stringModels[name] = stringModel;
        }

        public void AddObjectModel(string name, object objectEntity)
        {
            _objectModels[name] = objectEntity;
        }

        protected string Get(string name)
        {
            if (!_stringModels.ContainsKey(name)) {
                return null;
            }
            return _stringModels[name];
        }

        /// <summary>
        /// The converter runs on the stored text; for example, int.Parse turns "42" into 42. A
        /// cached value of another type makes the cast throw InvalidCastException, and a missing
        /// name gives default(T), which is 0 for int.
        /// </summary>
        protected T Get<T>(string name, Func<string, T> converter)
        {
            try {
                if (_objectModels.ContainsKey(name)) {
                    return (T)_objectModels[name];
                }

                if (!_stringModels.ContainsKey(name)) {
                    return default(T);
                }

                var stringModel = _stringModels[name];
                var model = converter(stringModel);
                AddObjectModel(name, model);

                return model;
            } catch (Exception x) {
                throw x;
            }
        }

        protected M Get<M>(string name) where M : ApiResponseUnit
        {
            try {
                if (_objectModels.ContainsKey(name)) {
                    // A cached value of another type gives null here through as, unlike the cast
                    // in the converter overload.
                    return _objectModels[name] as M;
                }

                if (!_stringModels.ContainsKey(name)) {
                    return null;
                }

                // ParseJson yields null for empty or "[]" text, and that null is cached as well,
                // so the text is not parsed again.
                var model = ParseJson<M>(_stringModels[name]);
                AddObjectModel(name, model);

                return model;
            } catch (Exception x) {
                throw x;
            }
        }

        protected M[] GetArray<M>(string name) where M : ApiResponseUnit
        {
            try {
                if (_objectModels.ContainsKey(name)) {
                    return _objectModels[name] as M[];
                }

                if (!_stringModels.ContainsKey(name)) {
                    return null;
                }

                // Text other than "[]" must be a JSON object, because the converter loads a
                // JObject. Its property values become the elements and its property names are
                // dropped, so {"0":{...},"1":{...}} gives two elements.
                var collection = ParseJson<ApiCollection>(_stringModels[name]);
                if (collection is null) {
                    return null;
                }

                // An object with no properties gives null rather than an empty array, and that
                // result is not cached.
                if (!collection._stringModels.Any()) {
                    return null;
                }
                var array = collection._stringModels.Values.Select(ParseJson<M>).ToArray();
                AddObjectModel(name, array);

                return array;
            } catch (Exception x) {
                throw x;
            }
        }

        /// <summary>
        /// Null, empty and "[]" text map to null, so an empty list sent as an array reads as
        /// absent. Other text is deserialized by Json.NET through the converter named on M.
        /// </summary>
        private static M ParseJson<M>(string stringModel) where M : ApiResponseUnit
        {
            if (stringModel is null) {
                return null;
            }
            if (stringModel == "") {
                return null;
            }
            if (stringModel == "[]") {
                return null;
            }

            try {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<M>(stringModel);
            } catch (Exception x) {
                throw x;
            }
        }
    }
}
