/// <summary>
/// Four kinds of response that a Response can be tagged with, held in its responseType field.
/// </summary>
public enum ResponseType {
  HELPFUL, GOOFY, AGGRESIVE, UNSAFE
}
