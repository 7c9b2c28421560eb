/*
 * Describes one choice offered for a prompt: button text, a response type, reply text and a
 * continueID string, all set by the constructor.
 */
using Godot;

public class Response {
  public string buttonDesc;
  public ResponseType responseType;
  public string responseText;
  public string continueID;

  public Response(string buttonDesc, ResponseType responseType, string responseText, string continueID) {
    this.buttonDesc = buttonDesc;
    this.responseType = responseType;
    this.responseText = responseText;
    this.continueID = continueID;
  }
}
