/// <summary>
/// Four kinds of conversation that an Interaction can be tagged with, held in its conversationType
/// field.
/// </summary>
public enum ConversationType {
  HARMLESS, MALICIOUS, CONTINUING, NONE
}
