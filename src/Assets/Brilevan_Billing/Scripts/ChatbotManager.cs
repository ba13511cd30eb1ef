/*
 * Runs a chat panel that sends user prompts to a WebSocket server as JSON and shows the reply as
 * it streams back in tokens. Start opens the connection and starts ReceiveLoop. SendPrompt sends a
 * "chat" message, adds a user box and an empty reply box, and shows the stop button;
 * StopGeneration sends "stop". Each incoming token is queued through UnityMainThreadDispatcher,
 * appended to the raw reply and re-rendered with FormatResponse. A "stream_end" message, a receive
 * error or a stop brings back the send button.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PimDeWitte.UnityMainThreadDispatcher;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatbotManager : MonoBehaviour
{
    [Header("UI Elements")]
    public TMP_InputField ChatInput;
    public Button SendChatButton;
    public Button StopChatButton;
    public GameObject senderMessageBox;
    public GameObject receiverMessageBox;
    public RectTransform MessagesHolder;

    [Header("Connection")]
    public string ServerUrl;
    private ClientWebSocket ws;
    private CancellationTokenSource cts;

    /// <summary>
    /// The reply box made by the latest SendPrompt; tokens are dropped while it is null.
    /// </summary>
    private TMP_Text currentOutputText;
    /// <summary>
    /// The raw, unformatted reply so far. The whole text is re-formatted on every token because a
    /// marker pair such as "**" can be split across tokens.
    /// </summary>
    private string currentFullResponse;

    [Serializable]
    private class ClientMessage
    {
        public string type;    // "chat" or "stop"
        public string content; // message if type == "chat"
    }

    [Serializable]
    private class ServerMessage
    {
        public string type;    // "token" or "stream_end"
        public string content; // token content
    }

    public void Update()
    {
        SendChatButton.interactable = (ChatInput.text != string.Empty && !string.IsNullOrEmpty(ChatInput.text));

        // Return sends unless Left Shift is held. The button must be both interactable and
        // visible, and it is hidden while a reply streams, so Enter can't send mid-stream.
        if (Input.GetKeyDown(KeyCode.Return) && !Input.GetKey(KeyCode.LeftShift) && SendChatButton.interactable == true && SendChatButton.gameObject.activeSelf)
        {
            SendChatButton.onClick.Invoke();
        }
    }

    async void Start()
    {
        ws = new ClientWebSocket();
        cts = new CancellationTokenSource();

        SetGeneratingState(false); // initialize button states

        try
        {
            await ws.ConnectAsync(new Uri(ServerUrl), cts.Token);
            Debug.Log("✅ Connected to server");
            ReceiveLoop();
        }
        catch (Exception e)
        {
            Debug.LogError("🔥 Connection error: " + e.Message);
        }
    }

    public void SendPrompt()
    {
        // Input made only of whitespace can make the button interactable, but it is ignored here.
        if (string.IsNullOrWhiteSpace(ChatInput.text)) return;

        var payload = new ClientMessage { type = "chat", content = ChatInput.text };
        string json = JsonUtility.ToJson(payload);
        SendMessageAsync(json);

        var userMsgBox = Instantiate(senderMessageBox, MessagesHolder);
        userMsgBox.GetComponentInChildren<TMP_Text>().text = ChatInput.text;

        var aiMsgBox = Instantiate(receiverMessageBox, MessagesHolder);
        currentOutputText = aiMsgBox.GetComponentInChildren<TMP_Text>();
        currentOutputText.text = "";
        currentFullResponse = "";

        // Lays out the two new boxes at once rather than on the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(MessagesHolder);
        ChatInput.text = "";

        SetGeneratingState(true); // show stop, hide send
    }

    // 🔹 Method for stopping
    public void StopGeneration()
    {
        var payload = new ClientMessage { type = "stop" };
        string json = JsonUtility.ToJson(payload);
        SendMessageAsync(json);
        Debug.Log("🛑 Sent stop command to server.");

        // Immediately restore buttons
        SetGeneratingState(false);
    }

    private async Task SendMessageAsync(string message)
    {
        // If the socket isn't open, the message is dropped without an error.
        if (ws?.State == WebSocketState.Open)
        {
            var byteMsg = Encoding.UTF8.GetBytes(message);
            await ws.SendAsync(new ArraySegment<byte>(byteMsg), WebSocketMessageType.Text, true, cts.Token);
        }
    }

    private async Task ReceiveLoop()
    {
        var buffer = new ArraySegment<byte>(new byte[2048]);
        while (ws.State == WebSocketState.Open)
        {
            try
            {
                var result = await ws.ReceiveAsync(buffer, cts.Token);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", cts.Token);
                    break;
                }

                // Only the result.Count bytes filled by this receive are decoded.
                string message = Encoding.UTF8.GetString(buffer.Array, 0, result.Count);
                var serverMsg = JsonUtility.FromJson<ServerMessage>(message);

                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    // serverMsg is captured per message, so each queued action handles its own
                    // token.
                    if (serverMsg.type == "token" && currentOutputText != null)
                    {
                        currentFullResponse += serverMsg.content;
                        currentOutputText.text = FormatResponse(currentFullResponse);
                    }
                    else if (serverMsg.type == "stream_end")
                    {
                        Debug.Log("✅ Stream ended.");
                        SetGeneratingState(false); // restore buttons if stream naturally ends
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogError("🔥 ReceiveLoop error: " + e.Message);
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    SetGeneratingState(false);
                });
                break;
            }
        }
    }

    private string FormatResponse(string rawText)
    {
        // The rules run from longest marker to shortest: "***a***" becomes "<b><i>a</i></b>". If
        // the "**" rule ran first, it would leave stray asterisks.
        string formatted = Regex.Replace(rawText, @"\*\*\*(.+?)\*\*\*", "<b><i>$1</i></b>");
        formatted = Regex.Replace(formatted, @"\*\*(.+?)\*\*", "<b>$1</b>");
        formatted = Regex.Replace(formatted, @"\*(.+?)\*", "<i>$1</i>");
        formatted = Regex.Replace(formatted, @"~~(.+?)~~", "<s>$1</s>");
        formatted = Regex.Replace(formatted, @"__(.+?)__", "<u>$1</u>");
        formatted = Regex.Replace(formatted, @"^\* (.*)", "• $1", RegexOptions.Multiline);
        return formatted;
    }

    private void SetGeneratingState(bool isGenerating)
    {
        if (SendChatButton != null)
            SendChatButton.gameObject.SetActive(!isGenerating);

        if (StopChatButton != null)
            StopChatButton.gameObject.SetActive(isGenerating);
    }

    private async void OnDestroy()
    {
        // Cancelling first ends any pending receive or send. The close below uses
        // CancellationToken.None because cts is already cancelled.
        cts?.Cancel();
        if (ws != null)
        {
            if (ws.State == WebSocketState.Open)
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
            ws.Dispose();
        }
    }
}
