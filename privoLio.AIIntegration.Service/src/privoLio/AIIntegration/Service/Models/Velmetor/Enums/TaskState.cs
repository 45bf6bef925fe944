/*
 * Task states read from and written to JSON as strings such as "processing", through the
 * EnumMember values. Any string that fails to map deserialises to Unknown instead of throwing.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace privoLio.AIIntegration.Service.Models.Velmetor.Enums
{
    [JsonConverter(typeof(JsonStringEnumMemberConverter))]
    [JsonStringEnumMemberConverterOptions(deserializationFailureFallbackValue: TaskState.Unknown)]
    public enum TaskState
    {
        Unknown = 0,
        /// <summary>
        /// Undefined carries a null EnumMember value, unlike the other named states.
        /// </summary>
        [EnumMember(Value = null)]
        Undefined,
        [EnumMember(Value = "pre_processing")]
        PreProcessing,
        [EnumMember(Value = "processing")]
        Processing,
        [EnumMember(Value = "errored")]
        Errored,
        [EnumMember(Value = "completed")]
        Completed,
        [EnumMember(Value = "deleted")]
        Deleted,
    }
}
