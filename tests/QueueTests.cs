/*
 * Checks that NpMessageQueue hands messages out in first-in, first-out order. Peek reads the head
 * without removing it and returns false when the queue is empty, and Dequeue drops the head. An
 * empty array counts as a message, null is refused, and Dispose stops Enqueue.
 */
using System;
using Valvador.Queue;
using Xunit;

namespace Games.Tests
{
    public class QueueTests
    {
        [Fact]
        public void Queue_GivesMessagesInOrder()
        {
            NpMessageQueue queue = new NpMessageQueue();
            byte[] data;
            Assert.False(queue.Peek(out data));
            // Dequeue on an empty queue must not throw, because the test carries on past it.
            queue.Dequeue();

            queue.Enqueue(new byte[] { 1, 2, 3 });
            queue.Enqueue(new byte[0]);
            Assert.True(queue.Peek(out data));
            Assert.Equal(new byte[] { 1, 2, 3 }, data);
            queue.Dequeue();
            queue.Enqueue(new byte[] { 9 });
            Assert.True(queue.Peek(out data));
            Assert.Empty(data);
            queue.Dequeue();
            Assert.True(queue.Peek(out data));
            Assert.Equal(new byte[] { 9 }, data);
            queue.Dequeue();
            Assert.False(queue.Peek(out data));

            Assert.Throws<ArgumentNullException>(() => queue.Enqueue(null));
            queue.Dispose();
            Assert.Throws<ObjectDisposedException>(() => queue.Enqueue(new byte[1]));
        }
    }
}
