using UnityEngine;

/// <summary>
/// A message with a title, over a blurred backdrop when BlurBg is set.
/// </summary>
public class MessageDialog : MonoBehaviour
{
    public enum MessageType
    {
        OK,
        NO_CREDITS
    }

    public TextMesh messageTextMesh;
    public TextMesh titleTextMesh;
    public GameObject blurBackground;

    public MessageType Type { get; set; }

    public string Message
    {
        get { return messageTextMesh.text; }
        set { messageTextMesh.text = value; }
    }

    public string Title
    {
        get { return titleTextMesh.text; }
        set { titleTextMesh.text = value; }
    }

    public bool BlurBg
    {
        get { return blurBackground.activeSelf; }
        set { blurBackground.SetActive(value); }
    }
}
