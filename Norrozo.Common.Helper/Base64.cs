/*
 * Rewrites every string member named exactly Password into the Base64 form of its UTF-8 bytes, or
 * back, inside object graphs and JSON trees, changing them in place. The generic Encode and Decode
 * walk a graph by reflection through IterateRecusive, which calls EncodeObjectFunc or
 * DecodeObjectFunc on each visited object and records it in a per-call alreadyDone list so that no
 * object is processed twice. The nested Json class does the same on JToken trees, and its two
 * string helpers round-trip through Newtonsoft serialization. Most failures are swallowed: the
 * string converters return their input, and the graph and token walkers return their argument as
 * changed so far.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Norrozo.Common.Helper {
    public static class Base64 {
        /// <summary>
        /// Turns the text into UTF-8 bytes and then into Base64, so "abc" (bytes 61 62 63) becomes
        /// "YWJj". A null input throws inside GetBytes, and the catch hands back null, so a missing
        /// password stays missing.
        /// </summary>
        private static string Encode(string plainText) {
            try {
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

                return Convert.ToBase64String(plainTextBytes);
            } catch (Exception ex) {
                return plainText;
            }
        }

        /// <summary>
        /// Reverses Encode, so "YWJj" gives "abc". Text that is not valid Base64, such as a length
        /// that is not a multiple of four, throws in FromBase64CharArray and comes back unchanged.
        /// Plain text that happens to be valid Base64 is still decoded. Null input throws at
        /// ToCharArray and is returned as null.
        /// </summary>
        private static string Decode(string base64EncodedData) {
            try {
                var arr = base64EncodedData.ToCharArray();
                var base64EncodedBytes = Convert.FromBase64CharArray(arr, 0, arr.Length);

                return Encoding.UTF8.GetString(base64EncodedBytes);
            } catch (Exception ex) {
                return base64EncodedData;
            }
        }


        /// <summary>
        /// Changes obj in place and returns the same reference, so callers may ignore the result.
        /// If the walk throws part way, for example on a read-only Password property, the members
        /// already encoded stay encoded and the exception is discarded.
        /// </summary>
        public static T Encode<T>(T obj) where T : class {
            if (obj == null) return obj;

            try {
                var alreadyDone = new List<object>();
                IterateRecusive(obj, alreadyDone, EncodeObjectFunc);
                return obj;
            } catch (Exception ex) {

            }

            return obj;
        }

        /// <summary>
        /// Mirror of Encode&lt;T&gt; using DecodeObjectFunc. Members reached before an exception
        /// stay decoded.
        /// </summary>
        public static T Decode<T>(T obj) where T : class {
            if (obj == null) return obj;

            try {
                var alreadyDone = new List<object>();
                IterateRecusive(obj, alreadyDone, DecodeObjectFunc);
                return obj;
            } catch (Exception ex) {

            }

            return obj;
        }


        /// <summary>
        /// Encodes obj first, marks it as done, and then descends into class-typed, non-string
        /// public fields and then properties whose values are not yet in alreadyDone. Children are
        /// changed in place, so the value returned by the recursive call is not stored back.
        /// </summary>
        private static object EncodeObjectRecursive(object obj, List<object> alreadyDone) {
            obj = EncodeObject(obj);
            alreadyDone.Add(obj);

            var fieldsInObject = obj.GetType().GetFields();
            foreach (var fieldInObject in fieldsInObject) {
                if (fieldInObject.FieldType.IsClass && fieldInObject.FieldType != typeof(string)) {
                    object subObjectInFieldInObject = fieldInObject.GetValue(obj);
                    if (!alreadyDone.Contains(subObjectInFieldInObject)) {
                        subObjectInFieldInObject = EncodeObjectRecursive(subObjectInFieldInObject, alreadyDone);
                    }
                }
            }

            var propertysInObject = obj.GetType().GetProperties();
            for (int i = 0; i < propertysInObject.Length; i++) {
                var propertyInObject = propertysInObject[i];

                if (propertyInObject.PropertyType.IsClass && propertyInObject.PropertyType != typeof(string)) {
                    object subObjectInPropertyInObject = propertyInObject.GetValue(obj);
                    if (!alreadyDone.Contains(subObjectInPropertyInObject)) {
                        subObjectInPropertyInObject = EncodeObjectRecursive(subObjectInPropertyInObject, alreadyDone);
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Visits obj before its children: func runs, obj is recorded, then its own items if it is
        /// a collection, then its public fields, then its public properties. The null check at the
        /// top means null members are skipped, and null never enters alreadyDone. Contains uses
        /// Equals, so two distinct objects that compare equal are visited only once. Because the
        /// list is searched linearly, cost grows with the square of the graph size.
        /// </summary>
        private static object IterateRecusive(object obj, List<object> alreadyDone, Action<object> func) {
            if (obj == null) return obj;

            func(obj);
            alreadyDone.Add(obj);

            var propertiesInObject = obj.GetType().GetProperties();
            var fieldsInObject = obj.GetType().GetFields();

            object subObjectInFieldInObject = null;

            //判断是否是集合列表类型  
            if (typeof(IEnumerable).IsAssignableFrom(obj.GetType())) {
                foreach (var item_subObjectInFieldInObject in (IEnumerable)obj) {
                    if (!alreadyDone.Contains(item_subObjectInFieldInObject)) {
                        IterateRecusive(item_subObjectInFieldInObject, alreadyDone, func);
                    }
                }
            }

            for (int i = 0, len = fieldsInObject.Length; i < len; i++) {
                var fieldInObject = fieldsInObject[i];
                // IsClass is false for value types and interfaces, so a member declared as an
                // interface type, for example IList<T>, is not walked, even when it holds a class
                // instance.
                if (fieldInObject.FieldType.IsClass && fieldInObject.FieldType != typeof(string)) {
                    //判断是否是集合列表类型  
                    if (typeof(IEnumerable).IsAssignableFrom(fieldInObject.FieldType)) {
                        subObjectInFieldInObject = fieldInObject.GetValue(obj);
                        // A null collection member is skipped here because the foreach below would
                        // throw on null.
                        if (subObjectInFieldInObject == null) continue;
                        foreach (var item_subObjectInFieldInObject in (IEnumerable)subObjectInFieldInObject) {
                            if (!alreadyDone.Contains(item_subObjectInFieldInObject)) {
                                IterateRecusive(item_subObjectInFieldInObject, alreadyDone, func);
                            }
                        }
                    } else {
                        subObjectInFieldInObject = fieldInObject.GetValue(obj);
                        if (!alreadyDone.Contains(subObjectInFieldInObject)) {
                            IterateRecusive(subObjectInFieldInObject, alreadyDone, func);
                        }
                    }
                }
            }

            for (int i = 0, len = propertiesInObject.Length; i < len; i++) {
                var propertyInObject = propertiesInObject[i];
                // Indexers such as a list's Item property need arguments, and GetValue without
                // them would throw, so they are skipped.
                if (propertyInObject.GetIndexParameters().Length > 0) continue;
                if (propertyInObject.PropertyType.IsClass && propertyInObject.PropertyType != typeof(string)) {
                    //判断是否是集合列表类型  
                    if (typeof(IEnumerable).IsAssignableFrom(propertyInObject.PropertyType)) {
                        subObjectInFieldInObject = propertyInObject.GetValue(obj);
                        if (subObjectInFieldInObject == null) continue;
                        foreach (var item_subObjectInFieldInObject in (IEnumerable)subObjectInFieldInObject) {
                            if (!alreadyDone.Contains(item_subObjectInFieldInObject)) {
                                IterateRecusive(item_subObjectInFieldInObject, alreadyDone, func);
                            }
                        }
                    } else {
                        subObjectInFieldInObject = propertyInObject.GetValue(obj);
                        if (!alreadyDone.Contains(subObjectInFieldInObject)) {
                            IterateRecusive(subObjectInFieldInObject, alreadyDone, func);
                        }
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Decodes obj and then walks its class-typed public fields and properties.
        /// Collection-typed members have each item decoded, and other members are decoded directly
        /// unless already in alreadyDone.
        /// </summary>
        private static object DecodeObjectRecursive(object obj, List<object> alreadyDone) {
            obj = DecodeObject(obj);

            var fieldsInObject = obj.GetType().GetFields();
            foreach (var fieldInObject in fieldsInObject) {
                if (fieldInObject.FieldType.IsClass && fieldInObject.FieldType != typeof(string)) {
                    //判断是否是集合列表类型  
                    if (typeof(IEnumerable).IsAssignableFrom(fieldInObject.FieldType)) {
                        object subObjectInFieldInObject = fieldInObject.GetValue(obj);
                        foreach (var item_subObjectInFieldInObject in (IEnumerable)subObjectInFieldInObject) {
                            if (!alreadyDone.Contains(item_subObjectInFieldInObject)) {
                                DecodeObjectRecursive(item_subObjectInFieldInObject, alreadyDone);
                            }
                        }
                    } else {
                        object subObjectInFieldInObject = fieldInObject.GetValue(obj);
                        if (!alreadyDone.Contains(subObjectInFieldInObject)) {
                            subObjectInFieldInObject = DecodeObjectRecursive(subObjectInFieldInObject, alreadyDone);
                        }
                    }
                }
            }

            var propertysInObject = obj.GetType().GetProperties();
            for (int i = 0; i < propertysInObject.Length; i++) {
                var propertyInObject = propertysInObject[i];
                if (propertyInObject.PropertyType.IsClass && propertyInObject.PropertyType != typeof(string)) {
                    //判断是否是集合列表类型  
                    if (typeof(IEnumerable).IsAssignableFrom(propertyInObject.PropertyType)) {
                        object subObjectInFieldInObject = propertyInObject.GetValue(obj);
                        foreach (var item_subObjectInFieldInObject in (IEnumerable)subObjectInFieldInObject) {
                            if (!alreadyDone.Contains(item_subObjectInFieldInObject)) {
                                DecodeObjectRecursive(item_subObjectInFieldInObject, alreadyDone);
                            }
                        }
                    } else {
                        object subObjectInPropertyInObject = propertyInObject.GetValue(obj);
                        if (!alreadyDone.Contains(subObjectInPropertyInObject)) {
                            subObjectInPropertyInObject = DecodeObjectRecursive(subObjectInPropertyInObject, alreadyDone);
                        }
                    }
                }
            }

            return obj;
        }




        /// <summary>
        /// Looks up a public property and a public field named exactly Password, case-sensitive,
        /// and encodes each one whose declared type is string. The property is handled first. A
        /// type with both has both encoded. Returns obj itself.
        /// </summary>
        private static object EncodeObject(object obj) {
            if (obj == null) return obj;
            var field = obj.GetType().GetField("Password");
            // The null-conditional makes a type without the property compare null to
            // typeof(string), which is false, so the block is skipped.
            if (obj.GetType().GetProperty("Password")?.PropertyType == typeof(string)) {
                string tmp = obj.GetType().GetProperty("Password").GetValue(obj) as string;

                tmp = Encode(tmp);

                obj.GetType().GetProperty("Password").SetValue(obj, tmp);
            }
            if (field?.FieldType == typeof(string)) {
                string tmp = obj.GetType().GetField("Password").GetValue(obj) as string;

                tmp = Encode(tmp);

                obj.GetType().GetField("Password").SetValue(obj, tmp);
            }
            return obj;
        }

        /// <summary>
        /// Mirror of EncodeObject. A Password value that was never encoded is usually left as is,
        /// because Decode returns input it cannot parse.
        /// </summary>
        private static object DecodeObject(object obj) {
            if (obj == null) return obj;

            var field = obj.GetType().GetField("Password");

            if (obj.GetType().GetProperty("Password")?.PropertyType == typeof(string)) {
                string tmp = obj.GetType().GetProperty("Password").GetValue(obj) as string;

                tmp = Decode(tmp);

                obj.GetType().GetProperty("Password").SetValue(obj, tmp);
            }
            if (field?.FieldType == typeof(string)) {
                string tmp = obj.GetType().GetField("Password").GetValue(obj) as string;

                tmp = Decode(tmp);

                obj.GetType().GetField("Password").SetValue(obj, tmp);
            }

            return obj;
        }



        /// <summary>
        /// Same steps as EncodeObject, shaped as an Action for IterateRecusive. It has no null
        /// check because IterateRecusive returns before calling func on null.
        /// </summary>
        private static void EncodeObjectFunc(object obj) {
            var field = obj.GetType().GetField("Password");
            if (obj.GetType().GetProperty("Password")?.PropertyType == typeof(string)) {
                string tmp = obj.GetType().GetProperty("Password").GetValue(obj) as string;

                tmp = Encode(tmp);

                obj.GetType().GetProperty("Password").SetValue(obj, tmp);
            }
            if (field?.FieldType == typeof(string)) {
                string tmp = obj.GetType().GetField("Password").GetValue(obj) as string;

                tmp = Encode(tmp);

                obj.GetType().GetField("Password").SetValue(obj, tmp);
            }
        }

        /// <summary>
        /// Decoding counterpart used by the generic Decode. SetValue on a property without a setter
        /// throws, which ends the whole walk in Decode&lt;T&gt;.
        /// </summary>
        private static void DecodeObjectFunc(object obj) {
            var field = obj.GetType().GetField("Password");

            if (obj.GetType().GetProperty("Password")?.PropertyType == typeof(string)) {
                string tmp = obj.GetType().GetProperty("Password").GetValue(obj) as string;

                tmp = Decode(tmp);

                obj.GetType().GetProperty("Password").SetValue(obj, tmp);
            }
            if (field?.FieldType == typeof(string)) {
                string tmp = obj.GetType().GetField("Password").GetValue(obj) as string;

                tmp = Decode(tmp);

                obj.GetType().GetField("Password").SetValue(obj, tmp);
            }
        }



        /// <summary>
        /// Applies the same Password rule to Newtonsoft token trees, matching the key exactly.
        /// Default serialization keeps C# member names, so a Password property in a class becomes
        /// the key Password.
        /// </summary>
        public static class Json {
            /// <summary>
            /// Arrays are processed element by element, and objects have their Password string
            /// replaced before each property value is recursed into, so nested objects and arrays
            /// at any depth are covered. Other token types come back untouched.
            /// </summary>
            public static JToken Encode(JToken token) {
                if (token == null) return token;

                try {
                    if (token.Type == JTokenType.Array) {
                        var array = (token as JArray);

                        for (int i = 0; i < array.Count; ++i) {
                            array[i] = Encode(array[i]);
                        }
                        return token;
                    } else if (token.Type == JTokenType.Object) {
                        var obj = (token as JObject);

                        var password = obj.GetValue("Password");
                        if (password != null && password.Type == JTokenType.String) {
                            string pswd = password.Value<string>();
                            // With a string argument, overload resolution picks the private
                            // Encode(string) over the generic Encode<T>, and the result is stored
                            // as a new JValue string.
                            obj["Password"] = Base64.Encode(pswd);
                        }

                        // Password has already been replaced by this point, so when the loop
                        // reaches it, the string leaf comes back unchanged and is not encoded
                        // twice.
                        foreach (var info in obj) {
                            var subtoken = obj[info.Key];
                            obj[info.Key] = Encode(subtoken);
                        }

                        return token;
                    } else {
                        return token;
                    }
                } catch (Exception ex) {

                }
                return token;
            }

            /// <summary>
            /// Mirror of Encode for tokens. An exception anywhere leaves the tree partly decoded
            /// and returns it as is.
            /// </summary>
            public static JToken Decode(JToken token) {
                if (token == null) return token;

                try {
                    if (token.Type == JTokenType.Array) {
                        var array = (token as JArray);

                        for (int i = 0; i < array.Count; ++i) {
                            array[i] = Decode(array[i]);
                        }
                        return token;
                    } else if (token.Type == JTokenType.Object) {
                        var obj = (token as JObject);

                        var password = obj.GetValue("Password");
                        if (password != null && password.Type == JTokenType.String) {
                            string pswd = password.Value<string>();
                            // Calls Decode(string), so a Password that is not valid Base64 keeps
                            // its current text.
                            obj["Password"] = Base64.Decode(pswd);
                        }

                        foreach (var info in obj) {
                            var subtoken = obj[info.Key];
                            obj[info.Key] = Decode(subtoken);
                        }

                        return token;
                    } else {
                        return token;
                    }
                } catch (Exception ex) {

                }
                return token;
            }


            /// <summary>
            /// Works on a serialized copy, so obj is not changed. The result is the token's default
            /// ToString output, which is indented JSON.
            /// </summary>
            public static string EncodeObject2Json<T>(T obj) {
                JToken token = JToken.Parse(JsonConvert.SerializeObject(obj));
                Encode(token);
                return token.ToString();
            }

            /// <summary>
            /// JToken.Parse throws on malformed JSON, and nothing here catches it. The decoded tree
            /// is turned back into text and then deserialized into T.
            /// </summary>
            public static T DecodeJson2Object<T>(string json) {
                JToken token = JToken.Parse(json);
                Decode(token);
                json = token.ToString();
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}
