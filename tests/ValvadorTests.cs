/*
 * Starts one ValvadorServer on a free loopback port and drives NpCloud and NpChat against it. The
 * Recorder receives every callback and turns it into a line of text. Take then pumps Update until
 * the line it is waiting for appears. OtherUser is a raw WebSocket client that sends the server's
 * JSON by hand, so that a second user can join rooms, post messages and see notifications. Each
 * test connects with its own uid, so that tests sharing the server stay apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valvador.Cloud;
using Valvador.Common.Exception;
using Valvador.Common.Log;
using Valvador.Server;
using Xunit;

namespace Games.Tests
{
    public class ValvadorTests
    {
        /// <summary>
        /// Lazy starts the server only once, on the first use of sUrl by any test, and every test
        /// in the class then shares it.
        /// </summary>
        private static readonly Lazy<string> sUrl = new Lazy<string>(() =>
        {
            // Binding port 0 lets the operating system choose a free port. The probe is stopped so
            // that the server can bind that same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The task from Run is discarded, so the server keeps running in the background. The
            // http prefix and the ws URL that is returned name the same endpoint.
            _ = new ValvadorServer("http://127.0.0.1:" + port + "/").Run();
            return "ws://127.0.0.1:" + port + "/";
        });

        // Every callback as a line of text, and the log.
        private class Recorder : INpCloud, INpChat, INpDebugLog
        {
            /// <summary>
            /// Take removes each line it matches, so a later Take cannot match the same callback
            /// twice. Lines nobody has matched yet wait for later calls, in any order.
            /// </summary>
            public List<string> Events = new List<string>();
            public List<string> Logs = new List<string>();
            /// <summary>
            /// OnCreateRoom sets this, and tests read it only after taking the create event.
            /// </summary>
            public string RoomId;

            public void OnConnect() { Events.Add("connect"); }
            public void OnDisconnect() { Events.Add("disconnect"); }
            public void OnFindUser(string roomId, uint[] users) { Events.Add("users " + string.Join(",", users)); }
            public void OnException(NpException exception) { Events.Add("error 0x" + exception.Code.ToString("X")); }
            public void OnGetRoomList(NpChatRoom[] rooms) { Events.Add("rooms " + string.Join(",", rooms.Select(room => room.Name))); }
            public void OnCreateRoom(NpChatRoom room, NpChatMessage message) { RoomId = room.Id; Events.Add("create " + room.Name + " " + room.Owner + " " + message.Message); }
            public void OnJoinRoom(NpChatMessage message) { Add("join", message); }
            public void OnRecconectRoom(NpChatMessage message) { Add("reconnect", message); }
            public void OnLeaveRoom(NpChatMessage message) { Add("leave", message); }
            public void OnRemoveRoom(string roomId) { Events.Add("remove " + roomId); }
            public void OnForceLeaveRoom(NpChatMessage message) { Add("out", message); }
            public void OnMessage(NpChatMessage message) { Add("message", message); }
            public void OnGetRoomMsgLog(string roomId, NpChatMessage[] messages) { Events.Add("log " + string.Join(",", messages.Select(message => message.Message))); }
            public void Log(string message) { Logs.Add(message); }

            private void Add(string name, NpChatMessage message)
            {
                // For room r, user 22 and message "hi", this gives "join r 22 hi". An empty
                // message leaves a trailing space, which is why tests expect text such as "out r
                // 22 ".
                Events.Add(name + " " + message.RoomId + " " + message.UserId + " " + message.Message);
            }

            // Calls Update, as a game does each frame, until a callback starting with the text has come.
            public string Take(NpCloud cloud, string expected)
            {
                // Callbacks arrive through cloud.Update, so the loop calls Update every 10 ms
                // until a line matches. If nothing matches within 10 seconds, the assert fails and
                // lists the events that are still pending.
                Stopwatch watch = Stopwatch.StartNew();
                while (true)
                {
                    string found = Events.Find(line => line.StartsWith(expected));
                    if (found != null && Events.Remove(found)) { return found; }
                    Assert.True(watch.ElapsedMilliseconds < 10000, "no " + expected + " in " + string.Join(" | ", Events));
                    cloud.Update();
                    Thread.Sleep(10);
                }
            }
        }

        // A second user, speaking the server's JSON directly.
        private class OtherUser
        {
            private ClientWebSocket mSocket = new ClientWebSocket();

            public OtherUser(uint uid)
            {
                // The uid header identifies this user to the server, as the later join events
                // carrying 22 or 32 show. The blocking Wait means the handshake is complete when
                // the constructor returns.
                mSocket.Options.SetRequestHeader("uid", uid.ToString());
                mSocket.ConnectAsync(new Uri(sUrl.Value), CancellationToken.None).Wait();
            }

            public void Send(string json)
            {
                mSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }

            public string Receive(string expected)
            {
                // Frames are read one at a time into this 8192-byte buffer. A frame without the
                // expected text is thrown away and cannot be received later.
                byte[] buffer = new byte[0x2000];
                while (true)
                {
                    Task<WebSocketReceiveResult> receive = mSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // Each frame has its own 10-second limit, so the total wait grows with the
                    // number of frames skipped.
                    Assert.True(receive.Wait(10000), "no " + expected);
                    string text = Encoding.UTF8.GetString(buffer, 0, receive.Result.Count);
                    if (text.Contains(expected)) { return text; }
                }
            }
        }

        private static NpChat Connect(Recorder recorder, NpCloud cloud, uint uid)
        {
            // The NpChat is created before Connect and is not given the cloud. The Take on
            // "connect" blocks until OnConnect has fired.
            NpChat chat = new NpChat(recorder);
            cloud.Connect(sUrl.Value, uid);
            recorder.Take(cloud, "connect");
            return chat;
        }

        [Fact]
        public void Cloud_ConnectsSuspendsResumesAndDisconnects()
        {
            Recorder recorder = new Recorder();
            // The recorder is passed twice, once for callbacks and once as the debug log that the
            // final assert on Logs reads.
            NpCloud cloud = new NpCloud(recorder, recorder);
            cloud.Disconnect();
            // Assert.Single runs without any Update, so this error is added during the Disconnect
            // call itself.
            Assert.Equal("error 0x320", Assert.Single(recorder.Events));
            recorder.Events.Clear();
            // An unreachable http address produces the same code, but only after Update has been
            // pumped.
            cloud.Connect("http://127.0.0.1:1/", 11);
            recorder.Take(cloud, "error 0x320");

            cloud.PingIntervalTime = 5;
            cloud.Connect(sUrl.Value, 11, new Dictionary<string, object> { { "game", "test" } });
            recorder.Take(cloud, "connect");
            cloud.Suspend();
            recorder.Take(cloud, "disconnect");
            cloud.Resume();
            recorder.Take(cloud, "connect");
            cloud.FindUser("no-room");
            recorder.Take(cloud, "error 0x321");
            cloud.Disconnect();
            recorder.Take(cloud, "disconnect");
            // Outgoing requests are logged as lines that start with "send " followed by their
            // JSON.
            Assert.Contains(recorder.Logs, line => line.StartsWith("send ") && line.Contains("\"command\":\"FindUser\""));

            // After Dispose, Update, Resume and Suspend do nothing and do not throw, while Connect
            // and FindUser throw.
            cloud.Dispose();
            cloud.Update();
            cloud.Resume();
            cloud.Suspend();
            Assert.Throws<ObjectDisposedException>(() => cloud.Connect(sUrl.Value, 11));
            Assert.Throws<ObjectDisposedException>(() => cloud.FindUser("1"));
        }

        [Fact]
        public void Chat_RoomsComeAndGo()
        {
            Recorder recorder = new Recorder();
            using NpCloud cloud = new NpCloud(recorder);
            NpChat chat = Connect(recorder, cloud, 21);
            OtherUser other = new OtherUser(22);

            // A type-0 room appears in the default room list but not in the list filtered with
            // Type = 1.
            chat.CreateRoom("Hall", 0, "open");
            recorder.Take(cloud, "create Hall 21 open");
            string id = recorder.RoomId;
            chat.GetRoomList(new NpChatGetRoomListData());
            Assert.Contains("Hall", recorder.Take(cloud, "rooms "));
            chat.GetRoomList(new NpChatGetRoomListData { Type = 1 });
            Assert.DoesNotContain("Hall", recorder.Take(cloud, "rooms "));

            // The second user joins through raw JSON, and the creator is told about it through
            // OnJoinRoom.
            other.Send("{\"command\":\"JoinRoom\",\"roomId\":\"" + id + "\",\"message\":\"hi\"}");
            recorder.Take(cloud, "join " + id + " 22 hi");
            cloud.FindUser(id);
            // The users come back in joining order: owner 21, then 22.
            recorder.Take(cloud, "users 21,22");
            chat.ForceLeaveRoom(id, 22);
            // The owner gets OnForceLeaveRoom with an empty message, and the removed user's socket
            // also receives a ForceLeaveRoom command.
            recorder.Take(cloud, "out " + id + " 22 ");
            other.Receive("\"command\":\"ForceLeaveRoom\"");
            chat.LeaveRoom(id, 21, "bye");
            recorder.Take(cloud, "leave " + id + " 21 bye");
            // After leaving, user 21 can join the same room again.
            chat.JoinRoom(id, "again");
            recorder.Take(cloud, "join " + id + " 21 again");
            chat.RecconectRoom(id, "back");
            recorder.Take(cloud, "reconnect " + id + " 21 back");
            chat.RemoveRoom(id);
            recorder.Take(cloud, "remove " + id);
        }

        [Fact]
        public void Chat_MessagesReachTheMembersAndTheLog()
        {
            Recorder recorder = new Recorder();
            using NpCloud cloud = new NpCloud(recorder);
            NpChat chat = Connect(recorder, cloud, 31);
            OtherUser other = new OtherUser(32);
            chat.CreateRoom("Talk", 0);
            recorder.Take(cloud, "create Talk 31 ");
            string id = recorder.RoomId;
            other.Send("{\"command\":\"JoinRoom\",\"roomId\":\"" + id + "\"}");
            recorder.Take(cloud, "join " + id + " 32 ");

            chat.SendMessage(id, "hello", new Dictionary<string, object> { { "n", 1 } });
            recorder.Take(cloud, "message " + id + " 31 hello");
            // The param dictionary reaches other members as JSON, here "param":{"n":1}.
            Assert.Contains("\"param\":{\"n\":1}", other.Receive("hello"));
            other.Send("{\"command\":\"SendMessage\",\"roomId\":\"" + id + "\",\"message\":\"yo\"}");
            recorder.Take(cloud, "message " + id + " 32 yo");
            // With a count of 1 only the newest message, "yo", comes back. With 5 both come back
            // oldest first, giving "hello,yo".
            chat.GetRoomMsgLog(id, 1);
            recorder.Take(cloud, "log yo");
            chat.GetRoomMsgLog(id, 5);
            recorder.Take(cloud, "log hello,yo");

            chat.Dispose();
            // Disposing the chat makes later calls throw, even though the cloud stays connected.
            Assert.Throws<ObjectDisposedException>(() => chat.SendMessage(id, "late"));
        }

        [Fact]
        public void Chat_ServerErrorsReachOnException()
        {
            Recorder recorder = new Recorder();
            using NpCloud cloud = new NpCloud(recorder);
            NpChat chat = new NpChat(recorder);
            // A chat call made before any Connect reports 0x320 through Update, the same code
            // Disconnect gave while unconnected.
            chat.JoinRoom("1");
            recorder.Take(cloud, "error 0x320");

            cloud.Connect(sUrl.Value, 41);
            recorder.Take(cloud, "connect");
            OtherUser other = new OtherUser(42);
            other.Send("{\"command\":\"CreateRoom\",\"roomName\":\"Theirs\",\"type\":0}");
            // The room id is cut from the reply text between "roomId":" and the next quote.
            string id = other.Receive("Theirs").Split("\"roomId\":\"")[1].Split('"')[0];

            chat.JoinRoom("no-room");
            recorder.Take(cloud, "error 0x321");
            // A null room id gets the same code as an unknown room.
            cloud.FindUser(null);
            recorder.Take(cloud, "error 0x321");
            // User 41 never joined this room, so sending into it gives 0x322. Removing the room or
            // forcing user 42 out, when 42 created it, each gives 0x323.
            chat.SendMessage(id, "not in it");
            recorder.Take(cloud, "error 0x322");
            chat.RemoveRoom(id);
            recorder.Take(cloud, "error 0x323");
            chat.ForceLeaveRoom(id, 42);
            recorder.Take(cloud, "error 0x323");
        }
    }
}
