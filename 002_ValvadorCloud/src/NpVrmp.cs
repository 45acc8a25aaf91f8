/*
 * Owns a WebSocket connection to the cloud server and bridges its background receive loop to the
 * caller's thread. Open builds a ClientWebSocket with the uid and extra headers, then starts a
 * Task that connects and reads. Every complete frame is pushed as raw bytes into NpMessageQueue,
 * along with Connect, Disconnect and Error messages built by Report. Dequeue, called from
 * NpCloudSystem.Update, pops and deserializes these, while Send serializes and writes
 * synchronously. The connection parameters are kept, so Open with no arguments can reconnect after
 * Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Valvador.Common.Log;
using Valvador.Queue;

namespace Valvador.Cloud
{
    /// <summary>
    /// サーバーとの接続 ( WebSocket )
    /// 受信したメッセージはキューに積み、Update で呼び出し元のスレッドに渡す
    /// </summary>
    public class NpVrmp
    {
        //	コマンド定義 ( 接続の開始、終了、エラーも同じキューで通知する )
        internal const string COMMAND_CONNECT		= "Connect";
        internal const string COMMAND_DISCONNECT	= "Disconnect";
        internal const string COMMAND_ERROR			= "Error";

        //	エラーコード : 未接続
        internal const int ERROR_NOT_CONNECTED		= 0x320;

        /// <summary>
        /// Web defaults mean camelCase names and case-insensitive reading; Send, Dequeue and Report
        /// share them, so all three agree on the JSON shape.
        /// </summary>
        private static readonly JsonSerializerOptions sJsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        /// <summary>
        /// The receive task writes this queue and Dequeue reads it on the caller's thread.
        /// </summary>
        private NpMessageQueue		mQueue = new NpMessageQueue();		//!< 受信キュー
        private ClientWebSocket		mSocket;							//!< 接続
        private Task				mReceiveTask;						//!< 受信ループ
        private string				mUrl;								//!< サーバーURL
        private uint				mUid;								//!< ユーザーID
        private Dictionary<string, object>	mHeader;					//!< 接続時のヘッダー

        /// <summary>
        /// 送受信のログ
        /// </summary>
        internal INpDebugLog DebugLog { get; set; }

        /// <summary>
        /// サーバーPING送信間隔時間 ( 秒 : 次の接続から )
        /// </summary>
        public int PingIntervalTime { get; set; } = 30;

        /// <summary>
        /// 接続中か
        /// </summary>
        internal bool Active
        {
            // This is false during the handshake, so a Send before the Connect report gets the
            // not-connected error.
            get { return mSocket != null && mSocket.State == WebSocketState.Open; }
        }

        /// <summary>
        /// サーバー接続解除
        /// </summary>
        public void Disconnect()
        {
            Close();
        }

        /// <summary>
        /// ユーザー検索
        /// </summary>
        public void FindUser(string roomId)
        {
            Send(new NpVrmpMessage { Command = "FindUser", RoomId = roomId });
        }

        /// <summary>
        /// 接続 ( URL、ユーザーID、ヘッダーは再接続のために保持する )
        /// </summary>
        internal void Open(string url, uint uid, Dictionary<string, object> header)
        {
            mUrl = url;
            mUid = uid;
            mHeader = header;
            Open();
        }

        /// <summary>
        /// 保持している URL に接続
        /// </summary>
        internal void Open()
        {
            // A null URL means Open(url, uid, header) has never run.
            if (mUrl == null || Active)
            {
                return;
            }

            ClientWebSocket socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("uid", mUid.ToString());
            if (mHeader != null)
            {
                foreach (KeyValuePair<string, object> pair in mHeader)
                {
                    // Each value goes through Convert.ToString, so an int 5 is sent as "5".
                    socket.Options.SetRequestHeader(pair.Key, Convert.ToString(pair.Value));
                }
            }
            // PingIntervalTime is read only here, so 30 gives a keep-alive every 30 seconds on
            // this socket, and a later change waits for the next Open.
            socket.Options.KeepAliveInterval = TimeSpan.FromSeconds(PingIntervalTime);

            mSocket = socket;
            // The loop gets its own socket rather than reading mSocket, so it keeps using that
            // socket even after mSocket is replaced.
            mReceiveTask = Task.Run(() => Receive(socket, mUrl));
        }

        /// <summary>
        /// 接続を閉じ、受信ループの終了を待つ
        /// </summary>
        internal void Close()
        {
            if (!Active)
            {
                return;
            }

            // Only the output side is closed here; the loop then receives the server's Close
            // frame, ends and reports Disconnect, which is why Close waits on it. Both waits block
            // the caller.
            mSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
            mReceiveTask.Wait();
        }

        /// <summary>
        /// 送信 ( 未接続ならエラーを通知する )
        /// </summary>
        internal void Send(NpVrmpMessage message)
        {
            if (!Active)
            {
                Report(COMMAND_ERROR, ERROR_NOT_CONNECTED);
                return;
            }

            byte[] data = JsonSerializer.SerializeToUtf8Bytes(message, sJsonOptions);
            Log("send", data);
            // This blocks until the whole message is written as one text frame.
            mSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        /// <summary>
        /// 受信キューから一つ取り出す ( 空なら null )
        /// </summary>
        internal NpVrmpMessage Dequeue()
        {
            byte[] data;
            if (!mQueue.Peek(out data))
            {
                return null;
            }
            mQueue.Dequeue();

            Log("receive", data);
            // Deserialization runs on the caller's thread, so malformed JSON throws a
            // JsonException out of Update.
            return JsonSerializer.Deserialize<NpVrmpMessage>(data, sJsonOptions);
        }

        /// <summary>
        /// 受信ループ
        /// </summary>
        private async Task Receive(ClientWebSocket socket, string url)
        {
            try
            {
                await socket.ConnectAsync(new Uri(url), CancellationToken.None);
                Report(COMMAND_CONNECT, 0);

                // Messages larger than this 8192-byte buffer are gathered in the stream until
                // EndOfMessage, so a 20000-byte message takes at least three reads.
                byte[] buffer = new byte[0x2000];
                MemoryStream stream = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // A Close frame ends the loop, while binary frames are queued the same way as
                    // text frames.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    stream.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        mQueue.Enqueue(stream.ToArray());
                        stream.SetLength(0);
                    }
                }

                //	サーバーから閉じられた場合は応答する
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                }
                Report(COMMAND_DISCONNECT, 0);
            }
            catch (Exception)
            {
                // Any failure, during the handshake or mid-stream, becomes a single Error report
                // with the not-connected code and no Disconnect, so listeners see OnException
                // instead of OnDisconnect.
                Report(COMMAND_ERROR, ERROR_NOT_CONNECTED);
            }
        }

        /// <summary>
        /// 接続の状態をキューで通知する
        /// </summary>
        private void Report(string command, int code)
        {
            // Code becomes the NpException code at the listener, and is 0 for Connect and
            // Disconnect.
            mQueue.Enqueue(JsonSerializer.SerializeToUtf8Bytes(new NpVrmpMessage { Command = command, Code = code }, sJsonOptions));
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        private void Log(string direction, byte[] data)
        {
            if (DebugLog != null)
            {
                DebugLog.Log(direction + " " + Encoding.UTF8.GetString(data));
            }
        }
    }
}
