/*
 * Everything runs from one thread: Main polls cloud.Update every 50 ms while a background task
 * reads standard input. The callbacks run inside Update and move the client through its states by
 * setting mConnected and mRoomId. Shutdown is sequenced by waiting on those fields: Main leaves
 * until mRoomId is null, disconnects until mConnected is false, then disposes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvador.Cloud;
using Valvador.Common.Exception;

// The cloud example: a chat client. It connects, joins the room named on its command line (creating it when the
// room list lacks it), sends each line of standard input as a message and prints every callback; at the end of
// input it leaves, disconnects and disposes. When the link cannot be made or is lost, it ends with exit code 1.
//   dotnet run --project examples/ValvadorChat -- ws://127.0.0.1:PORT/ UID ROOM
namespace Valvador.Examples
{
    public class ValvadorChat : INpCloud, INpChat
    {
        private readonly uint mUid;
        private readonly string mRoomName;
        private NpChat mChat;
        private string mRoomId;
        private bool mConnected;

        private ValvadorChat(uint uid, string roomName)
        {
            mUid = uid;
            mRoomName = roomName;
        }

        public static void Main(string[] args)
        {
            ValvadorChat client = new ValvadorChat(uint.Parse(args[1]), args[2]);
            NpCloud cloud = new NpCloud(client);
            client.mChat = new NpChat(client);
            cloud.Connect(args[0], client.mUid);

            Task<string> line = Task.Run(Console.ReadLine);
            // The loop runs until a room is set and the input task has finished with null at end
            // of input; a line read before the room is known waits, unsent, until the room ID
            // arrives.
            while (client.mRoomId == null || !line.IsCompleted || line.Result != null)
            {
                cloud.Update();
                // Only one ReadLine task exists at a time, and a new one starts just after its
                // line is sent.
                if (client.mRoomId != null && line.IsCompleted && line.Result != null)
                {
                    client.mChat.SendMessage(client.mRoomId, line.Result);
                    line = Task.Run(Console.ReadLine);
                }
                Thread.Sleep(50);
            }

            // The loop can only exit with mRoomId set, so a room is always known here.
            client.mChat.LeaveRoom(client.mRoomId, client.mUid, "bye");
            // This waits for the user's own leave notice, which clears mRoomId in OnLeaveRoom or
            // OnForceLeaveRoom.
            while (client.mRoomId != null) { cloud.Update(); Thread.Sleep(50); }
            cloud.Disconnect();
            // This waits for OnDisconnect to clear mConnected before disposing.
            while (client.mConnected) { cloud.Update(); Thread.Sleep(50); }
            client.mChat.Dispose();
            cloud.Dispose();
        }

        public void OnConnect()
        {
            Console.WriteLine("connected");
            mConnected = true;
            // The room list reply triggers either a join or a create, so entering the room starts
            // right after connecting.
            mChat.GetRoomList(new NpChatGetRoomListData());
        }

        public void OnDisconnect()
        {
            Console.WriteLine("disconnected");
            mConnected = false;
        }

        public void OnFindUser(string roomId, uint[] users)
        {
            Console.WriteLine("room " + roomId + " users " + string.Join(",", users));
        }

        public void OnException(NpException exception)
        {
            Console.WriteLine("error 0x" + exception.Code.ToString("X"));
            if (exception.Code == 0x320) { Environment.Exit(1); }    // no link: it could not be made or was lost
        }

        public void OnGetRoomList(NpChatRoom[] rooms)
        {
            Console.WriteLine("rooms: " + string.Join(", ", rooms.Select(room => room.Name)));
            // The match is by name and takes the first hit, so with two rooms of the same name the
            // first one listed is joined.
            NpChatRoom found = rooms.FirstOrDefault(room => room.Name == mRoomName);
            // A creator's room ID comes from OnCreateRoom, not from a join notice.
            if (found == null) { mChat.CreateRoom(mRoomName, 0, "created"); }
            else { mChat.JoinRoom(found.Id, "hello"); }
        }

        public void OnCreateRoom(NpChatRoom room, NpChatMessage message)
        {
            Console.WriteLine("created room " + room.Name + " (" + room.Id + ")");
            mRoomId = room.Id;
        }

        public void OnJoinRoom(NpChatMessage message)
        {
            Console.WriteLine("user " + message.UserId + " joined: " + message.Message);
            // Join notices arrive for every member and only this user's own notice sets mRoomId;
            // with mUid 7, a notice for user 9 only prints.
            if (message.UserId == mUid) { mRoomId = message.RoomId; }
        }

        public void OnRecconectRoom(NpChatMessage message)
        {
            Console.WriteLine("user " + message.UserId + " reconnected");
        }

        public void OnLeaveRoom(NpChatMessage message)
        {
            Console.WriteLine("user " + message.UserId + " left: " + message.Message);
            // This user's own leave notice is what releases the wait after LeaveRoom in Main.
            if (message.UserId == mUid) { mRoomId = null; }
        }

        public void OnRemoveRoom(string roomId)
        {
            Console.WriteLine("room " + roomId + " removed");
        }

        public void OnForceLeaveRoom(NpChatMessage message)
        {
            Console.WriteLine("user " + message.UserId + " was put out");
            if (message.UserId == mUid) { mRoomId = null; }
        }

        public void OnMessage(NpChatMessage message)
        {
            Console.WriteLine(message.UserId + ": " + message.Message);
        }

        public void OnGetRoomMsgLog(string roomId, NpChatMessage[] messages)
        {
            foreach (NpChatMessage message in messages) { Console.WriteLine("log " + message.UserId + ": " + message.Message); }
        }
    }
}
