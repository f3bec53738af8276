/*
 * Packs any object into a ValueSet with two entries, a type name under "Type" and a payload under
 * "Content", so it can travel over an app service connection, and unpacks it again on the other
 * side. GetAppServiceReadyTypeCode picks the payload form: XML text for objects, the underlying
 * integer for enums, and the raw value for primitives and primitive arrays. Send runs Serialize
 * and then SendMessageAsync. On receipt, TryDeserialize checks both keys, resolves the stored type
 * name, checks it against the requested T, and hands the work to Deserialize. Deserialize reverses
 * the payload form chosen for that type.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;
using Windows.Foundation.Collections;
using ValriRex.Common.Communication;

namespace ValriRex.Common.Communication
{
    public static class AppServiceExtensions
    {
        /// <summary>
        /// Each name's ToString gives the key string, "Type" or "Content", so sender and receiver
        /// agree on keys without literals.
        /// </summary>
        enum ValueSetKey
        {
            Type,
            Content
        }
        /// <summary>
        /// Only checks that both keys are present; a null set gives false, and the values are not
        /// inspected.
        /// </summary>
        public static bool IsValid(this ValueSet data)
        {
            if (data != null && data.ContainsKey(AppServiceExtensions.ValueSetKey.Type.ToString()) &&
                data.ContainsKey(AppServiceExtensions.ValueSetKey.Content.ToString()))
                return true;
            return false;
        }

        /// <summary>
        /// Any status other than Success, or a null response, makes TryDeserialize treat the
        /// response as carrying no message.
        /// </summary>
        public static bool IsValid(this AppServiceResponse response)
        {
            return response != null && response.Status == AppServiceResponseStatus.Success;
        }

        enum AppServiceTypeCode
        {
            Primitive,
            Enum,
            Object,
            Empty
        }

        /// <summary>
        /// Enums are tested first because Type.GetTypeCode reports an enum's underlying integer
        /// code, so they would otherwise fall into Primitive. An array counts as Primitive only
        /// when its element type does, and isUnderlyingType stops the check after one level. So
        /// int[] and string[] are Primitive, while int[][] and enum arrays are Object.
        /// </summary>
        static AppServiceTypeCode GetAppServiceReadyTypeCode(Type type, bool isUnderlyingType = false)
        {
            if (type.IsEnum)
                return AppServiceTypeCode.Enum;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    return AppServiceTypeCode.Empty;
                case TypeCode.Object:
                // Decimal and DateTime are sent as XML objects rather than raw values.
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                    if (type.IsArray && !isUnderlyingType && GetAppServiceReadyTypeCode(type.GetElementType(), true) == AppServiceTypeCode.Primitive)
                        return AppServiceTypeCode.Primitive;
                    return AppServiceTypeCode.Object;
                default:
                    return AppServiceTypeCode.Primitive;
            }
        }

        /// <summary>
        /// A null message yields a null set, not an empty one. The Type entry is the runtime type's
        /// full name, which the receiver must be able to resolve with Type.GetType.
        /// </summary>
        public static ValueSet Serialize(this object message)
        {
            if (message == null)
                return null;

            ValueSet valueSet = new ValueSet()
            {
                {AppServiceExtensions.ValueSetKey.Type.ToString(), message.GetType().ToString()},
            };
            switch (GetAppServiceReadyTypeCode(message.GetType()))
            {
                case AppServiceTypeCode.Object:
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        try
                        {
                            new XmlSerializer(message.GetType()).Serialize(stringWriter, message);
                            valueSet.Add(AppServiceExtensions.ValueSetKey.Content.ToString(), stringWriter.ToString());
                        }
                        catch (Exception ex)
                        {
                            // Logs the object that failed to serialize, then lets the exception
                            // reach the caller.
                            Logger.WriteLine($"Object {message}");
                            throw ex;
                        }
                    }

                    break;
                case AppServiceTypeCode.Enum:
                    // An enum travels as its underlying integer; the receiver rebuilds it from
                    // that number with Enum.ToObject.
                    valueSet.Add(AppServiceExtensions.ValueSetKey.Content.ToString(),
                        Convert.ChangeType(message, message.GetType().GetEnumUnderlyingType()));
                    break;
                case AppServiceTypeCode.Primitive:
                    valueSet.Add(AppServiceExtensions.ValueSetKey.Content.ToString(), message);
                    break;
                case AppServiceTypeCode.Empty:
                default:
                    // A placeholder object keeps the Content key present, so IsValid still passes
                    // on the receiving side.
                    valueSet.Add(AppServiceExtensions.ValueSetKey.Content.ToString(), new object());
                    break;
            }

            return valueSet;
        }

        /// <summary>
        /// An invalid response passes a null set, which fails IsValid, so the result is false with
        /// value left at its default.
        /// </summary>
        public static bool TryDeserialize<T>(this AppServiceResponse response, out T value)
        {
            return TryDeserialize<T>(response.IsValid() ? response.Message : null, out value);
        }

        /// <summary>
        /// Returns false instead of throwing for a set without both keys, a type not assignable to
        /// T, or any error while unpacking.
        /// </summary>
        public static bool TryDeserialize<T>(this ValueSet message, out T value)
        {
            if (message.IsValid())
            {
                System.Type type = null;
                string typeKey = string.Empty;
                try
                {
                    typeKey = message[AppServiceExtensions.ValueSetKey.Type.ToString()].ToString();
                    // When the stored name cannot be resolved, T itself is used, so a sender-only
                    // type name still unpacks as the requested type.
                    type = System.Type.GetType(typeKey) ?? typeof(T);
                    // For example, with T = ICommand, a stored command class that implements
                    // ICommand passes, and an unrelated type is refused here.
                    if (!typeof(T).IsAssignableFrom(type))
                    {
                        Logger.WriteLine($"{typeKey} {type}");
                        value = default;
                        return false;
                    }
                    value = (T)message.Deserialize(type);
                    return true;
                }
                catch (Exception ex)
                {
                    System.Type.GetType(typeKey);
                    System.Type.GetType("ValriRex.Common.Commands.NotificationCommand");
                    Logger.WriteLine($"{typeKey} {type}");
                    Logger.WriteLine(ex);
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Uses the type given by the caller, not the stored Type entry, to choose how Content is
        /// read.
        /// </summary>
        public static object Deserialize(this ValueSet message, Type type)
        {
            switch (GetAppServiceReadyTypeCode(type))
            {
                case AppServiceTypeCode.Object:
                    // A bare '&' becomes "&amp;", and entity references such as "&amp;" or "&lt;"
                    // stay as they are. For example, "a&b&amp;c" becomes "a&amp;b&amp;c".
                    string xmlContent = Regex.Replace(message[AppServiceExtensions.ValueSetKey.Content.ToString()].ToString(), "&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;");
                    using (StringReader stringReader = new StringReader(xmlContent))
                    {
                        try
                        {
                            return new XmlSerializer(type).Deserialize(stringReader);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLine($"Deserialize {type} failed!");
                            Logger.WriteLine(xmlContent);
                            throw ex;
                        }
                    }

                case AppServiceTypeCode.Enum:
                    try
                    {
                        // Turns the stored underlying integer back into the enum value of the
                        // given type.
                        return Enum.ToObject(type, message[AppServiceExtensions.ValueSetKey.Content.ToString()]);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine($"Deserialize enum failed!");
                        throw ex;
                    }

                case AppServiceTypeCode.Primitive:
                    // The stored value is returned unchanged, with no conversion to the requested
                    // type.
                    return message[AppServiceExtensions.ValueSetKey.Content.ToString()];
                case AppServiceTypeCode.Empty:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Serialization errors are logged and rethrown here, before anything is sent.
        /// </summary>
        public static IAsyncOperation<AppServiceResponse> Send<T>(this AppServiceConnection connection, T value)
        {
            try
            {
                var message = value.Serialize();
                return connection.SendMessageAsync(message);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex);
                throw ex;
            }
        }
    }
}
