/*
 * Lists eleven constructs with default values 0 to 10, in declared order from MESSAGE_LENGTH
 * through FIELD_ARRAY_LENGTH.
 */
namespace blink
{
    public enum ProtocolConstruct
    {
        MESSAGE_LENGTH,
        MESSAGE_ID,
        FIELD_INTEGER_TYPE,
        FIELD_BOOLEAN_TYPE,
        FIELD_LENGTH_DELIMITED,
        FIELD_STRING_TYPE,
        FIELD_BINARY_TYPE,
        FIELD_RECORD_TYPE,
        FIELD_RECORD_LENGTH,
        FIELD_RECORD_ID,
        FIELD_ARRAY_LENGTH
    }
}
