/*
 * Holds one step of a conversation: a prompt, its type, the responses offered and an ordering
 * number, all set once by the constructor.
 */
using Godot;
using System.Collections.Generic;

public class Interaction {
  public string id;
  public ConversationType conversationType;
  public string userPrompt;
  public List<Response> possibleResponses;
  public string whatYouCaused;
  public int order;

  /// <summary>
  /// The parameters put order before whatYouCaused, and the response list is stored by reference,
  /// not copied.
  /// </summary>
  public Interaction(string id, ConversationType conversationType, string userPrompt, List<Response> possibleResponses, int order, string whatYouCaused) {
    this.id = id;
    this.conversationType = conversationType;
    this.userPrompt = userPrompt;
    this.possibleResponses = possibleResponses;
    this.whatYouCaused = whatYouCaused;
    this.order = order;
  }
}
