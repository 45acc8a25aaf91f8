// Stand-in for the game's cloud and chat server: not the real server, a console program that listens on the
// loopback address given on its command line, keeps users, rooms, members and message logs in memory, answers
// the Valvador client's requests (JSON over a WebSocket) and passes a room's joins, leaves, put-outs and
// messages on to every member of the room.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Valvador.Server
{
    public class ValvadorServer
    {
        private const int kNoSuchRoom = 0x321;
        private const int kNotMember = 0x322;
        private const int kNotOwner = 0x323;

        private class Room
        {
            public string Id;
            public string Name;
            public byte Type;
            public uint Owner;
            public List<uint> Members = new List<uint>();
            public List<JsonObject> Log = new List<JsonObject>();
        }

        private readonly HttpListener listener_ = new HttpListener();
        private readonly Dictionary<uint, WebSocket> users_ = new Dictionary<uint, WebSocket>();
        private readonly Dictionary<string, Room> rooms_ = new Dictionary<string, Room>();
        private int last_room_id_ = 0;

        public static void Main(string[] args)
        {
            ValvadorServer server = new ValvadorServer(args[0]);
            Console.WriteLine("Valvador stand-in server on " + args[0]);
            server.Run().Wait();
        }

        // prefix: such as http://127.0.0.1:8080/
        public ValvadorServer(string prefix)
        {
            listener_.Prefixes.Add(prefix);
        }

        public async Task Run()
        {
            listener_.Start();
            while (true)
            {
                HttpListenerContext context = await listener_.GetContextAsync();
                _ = Serve(context);
            }
        }

        // One connected user: the uid comes in the request's header.
        private async Task Serve(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }
            uint uid = uint.Parse(context.Request.Headers["uid"]);
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            lock (users_) { users_[uid] = socket; }

            byte[] buffer = new byte[0x2000];
            MemoryStream stream = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) { break; }
                    stream.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) { continue; }
                    JsonObject request = JsonNode.Parse(stream.ToArray()).AsObject();
                    stream.SetLength(0);
                    lock (users_) { Answer(uid, request); }
                }
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
            lock (users_)
            {
                if (users_[uid] == socket) { users_.Remove(uid); }
            }
        }

        private void Answer(uint uid, JsonObject request)
        {
            string command = (string)request["command"];
            string room_id = (string)request["roomId"];
            Room room = null;
            if (room_id == null ? command != "GetRoomList" && command != "CreateRoom" : !rooms_.TryGetValue(room_id, out room))
            {
                Send(uid, Error(kNoSuchRoom));
                return;
            }

            switch (command)
            {
                case "FindUser":
                    Send(uid, new JsonObject { ["command"] = command, ["roomId"] = room.Id, ["users"] = ToJson(room.Members) });
                    break;
                case "GetRoomList":
                    byte type = (byte)request["type"];
                    Send(uid, new JsonObject { ["command"] = command, ["rooms"] = new JsonArray(rooms_.Values.Where(each => each.Type == type).Select(ToJson).ToArray()) });
                    break;
                case "CreateRoom":
                    room = new Room { Id = (++last_room_id_).ToString(), Name = (string)request["roomName"], Type = (byte)request["type"], Owner = uid };
                    room.Members.Add(uid);
                    rooms_.Add(room.Id, room);
                    JsonObject created = Notice(command, room, uid, request);
                    created["room"] = ToJson(room);
                    Send(uid, created);
                    break;
                case "JoinRoom":
                case "RecconectRoom":
                    if (!room.Members.Contains(uid)) { room.Members.Add(uid); }
                    SendToMembers(room, Notice(command, room, uid, request));
                    break;
                case "LeaveRoom":
                case "ForceLeaveRoom":
                    uint user = (uint)request["userId"];
                    if (command == "ForceLeaveRoom" && uid != room.Owner) { Send(uid, Error(kNotOwner)); break; }
                    if (!room.Members.Contains(user)) { Send(uid, Error(kNotMember)); break; }
                    SendToMembers(room, Notice(command, room, user, request));
                    room.Members.Remove(user);
                    break;
                case "RemoveRoom":
                    if (uid != room.Owner) { Send(uid, Error(kNotOwner)); break; }
                    rooms_.Remove(room.Id);
                    Send(uid, new JsonObject { ["command"] = command, ["roomId"] = room.Id });
                    break;
                case "SendMessage":
                    if (!room.Members.Contains(uid)) { Send(uid, Error(kNotMember)); break; }
                    JsonObject message = Notice(command, room, uid, request);
                    room.Log.Add(message);
                    SendToMembers(room, message);
                    break;
                case "GetRoomMsgLog":
                    int limit = (int)request["limit"];
                    JsonNode[] log = room.Log.Skip(Math.Max(0, room.Log.Count - limit)).Select(each => each.DeepClone()).ToArray();
                    Send(uid, new JsonObject { ["command"] = command, ["roomId"] = room.Id, ["log"] = new JsonArray(log) });
                    break;
            }
        }

        private static JsonObject Notice(string command, Room room, uint user, JsonObject request)
        {
            return new JsonObject
            {
                ["command"] = command,
                ["roomId"] = room.Id,
                ["userId"] = user,
                ["message"] = request["message"]?.DeepClone(),
                ["param"] = request["param"]?.DeepClone(),
            };
        }

        private static JsonObject Error(int code)
        {
            return new JsonObject { ["command"] = "Error", ["code"] = code };
        }

        private static JsonNode ToJson(Room room)
        {
            return new JsonObject { ["id"] = room.Id, ["name"] = room.Name, ["type"] = room.Type, ["owner"] = room.Owner, ["members"] = ToJson(room.Members) };
        }

        private static JsonArray ToJson(List<uint> users)
        {
            return new JsonArray(users.Select(user => (JsonNode)user).ToArray());
        }

        private void SendToMembers(Room room, JsonObject message)
        {
            foreach (uint user in room.Members) { Send(user, message); }
        }

        // A user who is not connected, or whose link fails, is passed over.
        private void Send(uint uid, JsonObject message)
        {
            WebSocket socket;
            if (!users_.TryGetValue(uid, out socket)) { return; }
            byte[] data = Encoding.UTF8.GetBytes(message.ToJsonString());
            try { socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
            catch (AggregateException) { }
        }
    }
}
