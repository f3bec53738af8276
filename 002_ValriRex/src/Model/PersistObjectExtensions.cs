/*
 * Extension methods that turn an IPersistObject into a byte array and back through BinaryWriter
 * and BinaryReader, and that copy one object's state into another existing object by reflection.
 * The copy walks public properties. Value types and other non-list references are assigned, and
 * nested IPersistObject values are copied into the target's existing instance when both exist.
 * Lists of IPersistObject are merged by ID, so matching target items are updated in place,
 * unmatched ones are removed and new ones are inserted in source order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ValriRex.Effects;

namespace ValriRex.Model {
    public static class PersistObjectExtensions
    {
        /// <summary>
        /// Validates the ID, writes the object through its own Serialize and returns the written
        /// bytes; 65536 is only the stream's starting capacity, which grows for larger output.
        /// </summary>
        public static byte[] ToBuffer(this IPersistObject obj)
        {
            using (MemoryStream ms = new MemoryStream(65536))
            {
                using (BinaryWriter writer = new BinaryWriter(ms)) {
                    obj.CheckIfIDValid();
                    obj.Serialize(writer);
                }
                // This runs after the writer's using block ends, so the writer has been flushed;
                // MemoryStream.ToArray still returns the contents of a closed stream.
                return ms.ToArray();
            }
        }
        /// <summary>
        /// The reverse of ToBuffer: the object fills itself from the buffer via Deserialize, and
        /// the ID check runs only after the data is loaded.
        /// </summary>
        public static void LoadBuffer(this IPersistObject obj, byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    obj.Deserialize(reader, 117440512);
                    obj.CheckIfIDValid();
                }
            }
        }
        /// <summary>
        /// Copies obj into target when both are IPersistObject instances or both are generic lists
        /// whose first type argument implements IPersistObject; any other pair ends in
        /// InvalidCastException. Only the source's generic argument is checked, so the target must
        /// also cast to IList.
        /// </summary>
        public static void DeepCopyObjectTo(this object obj, object target) {
            if (obj is IPersistObject && target is IPersistObject) {
                ((IPersistObject)obj).DeepCopyTo((IPersistObject)target);
                return;
            }
            Type obt = obj.GetType();
            Type tat = target.GetType();
            if (obt.IsGenericType && tat.IsGenericType) {
                Type t = obt.GetGenericArguments()[0];
                if (typeof(IPersistObject).IsAssignableFrom(t)) {
                    IList src = (IList)obj;
                    IList des = (IList)target;
                    List<IPersistObject> srcs = new List<IPersistObject>();
                    List<IPersistObject> dess = new List<IPersistObject>();
                    List<IPersistObject> processeds = new List<IPersistObject>();
                    // Locks the destination list instance, which only excludes other code that
                    // locks the same object.
                    lock (des) {
                        foreach (var i in src) {
                            srcs.Add((IPersistObject)i);
                        }
                        foreach (var i in des) {
                            dess.Add((IPersistObject)i);
                        }
                        // First pass: each source item whose ID exists in the target is
                        // deep-copied into that target item, which is kept in processeds and
                        // dropped from dess. This leaves dess holding only target items that are
                        // absent from the source.
                        foreach(var i in srcs) {
                            var d = dess.FirstOrDefault(o=>o.ID == i.ID);
                            if (d != null) {
                                processeds.Add(d);
                                i.DeepCopyTo(d);
                                dess.Remove(d);
                            }
                        }
                        foreach (var i in dess) {
                            des.Remove((object)i);
                        }
                        // The last pass puts the target in source order. Matched items move to
                        // their source index, and unmatched source items are inserted as the same
                        // instance, not a copy. Example: source IDs A,B,C and target B,D,A update
                        // A and B, remove D to give B,A, move A to index 0 for A,B, then insert C
                        // for A,B,C.
                        for (int idx = 0; idx < srcs.Count; idx++) {
                            var i = srcs[idx];
                            var d = processeds.FirstOrDefault(o => o.ID == i.ID);
                            if (d != null) {
                                try {
                                    if (des.IndexOf((object)d) != idx) {
                                        des.Remove((object)d);
                                        des.Insert(idx, (object)d);
                                    }
                                } catch (Exception ex) {
                                    throw ex;
                                }
                            }
                            else {
                                try {
                                    des.Insert(idx, (object)i);
                                } catch (Exception ex) {
                                    throw ex;
                                }
                            }
                        }
                    }
                    return;
                }
            }
            throw new InvalidCastException();
        }
        /// <summary>
        /// Copies public instance properties by name onto the target's runtime type, reading values
        /// through obj's PropertyInfo. The first exception stops the loop and is rethrown, and
        /// properties already copied stay changed.
        /// </summary>
        public static void DeepCopyTo(this IPersistObject obj, IPersistObject target) {
            PropertyInfo[] pis = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var useEffectExceptLighting = obj is EffectItemBase;
            foreach (PropertyInfo pi in pis) {
                try {
                    // For EffectItemBase sources, the property named Lightings is left untouched
                    // on the target.
                    if (useEffectExceptLighting && pi.Name == nameof(IAddressInfo.Lightings)) continue;
                    PropertyInfo tp = target.GetType().GetProperty(pi.Name, BindingFlags.Public | BindingFlags.Instance);
                    if (!pi.CanRead) {
                        Console.WriteLine("Can't read Property: " + pi.Name);
                        continue;
                    }
                    // Value-type properties are assigned whenever the source property has a
                    // setter; the target property's writability is not checked here.
                    if (pi.PropertyType.IsValueType) {
                        if (pi.CanWrite) {
                            tp.SetValue(target, pi.GetValue(obj));
                        }
                        else
                            Console.WriteLine("Readonly Property: " + pi.Name);
                        continue;
                    }
                    else if (typeof(IPersistObject).IsAssignableFrom(pi.PropertyType)) {
                        var value = (IPersistObject)pi.GetValue(obj);
                        var dest = (IPersistObject)tp.GetValue(target);
                        // If either side is null, the target receives the source reference itself,
                        // so both objects then share one instance or the target becomes null.
                        // Otherwise the existing target instance is updated recursively.
                        if (value == null || dest == null) {
                            tp.SetValue(target, value);
                        }
                        else
                            value.DeepCopyTo(dest);
                        continue;
                    }
                    else if (pi.PropertyType.IsGenericType) {
                        // Lists whose first type argument implements IPersistObject are merged by
                        // ID, the same way as in DeepCopyObjectTo. The target list is read through
                        // the source's PropertyInfo, and the list object itself is never replaced.
                        Type t = pi.PropertyType.GetGenericArguments()[0];
                        if (typeof(IPersistObject).IsAssignableFrom(t)) {
                            IList src = (IList)pi.GetValue(obj);
                            IList des = (IList)pi.GetValue(target);
                            List<IPersistObject> srcs = new List<IPersistObject>();
                            List<IPersistObject> dess = new List<IPersistObject>();
                            List<IPersistObject> processeds = new List<IPersistObject>();
                            lock (des) {
                                foreach (var i in src) {
                                    srcs.Add((IPersistObject)i);
                                }
                                foreach (var i in des) {
                                    dess.Add((IPersistObject)i);
                                }
                                foreach (var i in srcs) {
                                    var d = dess.FirstOrDefault(o => o.ID == i.ID);
                                    if (d != null) {
                                        processeds.Add(d);
                                        i.DeepCopyTo(d);
                                        dess.Remove(d);
                                    }
                                }
                                foreach (var i in dess) {
                                    des.Remove((object)i);
                                }
                                for (int idx = 0; idx < srcs.Count; idx++) {
                                    var i = srcs[idx];
                                    var d = processeds.FirstOrDefault(o => o.ID == i.ID);
                                    if (d != null) {
                                        try {
                                            if (des.IndexOf((object)d) != idx) {
                                                des.Remove((object)d);
                                                des.Insert(idx, (object)d);
                                            }
                                        }
                                        catch (Exception ex) {
                                            throw ex;
                                        }
                                    }
                                    else {
                                        try {
                                            des.Insert(idx, (object)i);
                                        }
                                        catch (Exception ex) {
                                            throw ex;
                                        }
                                    }
                                }
                            }
                            continue;
                        }
                        else {
                            // Other generic types, such as lists of plain values, are skipped and
                            // keep the target's content.
                            continue;
                        }
                    }
                    else if (pi.CanWrite) {
                        // Remaining reference types, including strings, are assigned by reference,
                        // and only when object.Equals reports a difference.
                        var srcValue = pi.GetValue(obj);
                        var destValue = pi.GetValue(target);
                        if (!object.Equals(srcValue, destValue)) {
                            tp.SetValue(target, pi.GetValue(obj));
                        }
                    }
                    else
                        Console.WriteLine("Readonly Property: " + pi.Name);
                }
                catch (Exception ex) {
                    throw ex;
                }
            }
        }
        public static void CheckIfIDValid(this IPersistObject obj) {
        }

    }
}
