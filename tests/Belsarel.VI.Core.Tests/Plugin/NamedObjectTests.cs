using System;
using System.IO;
using Belsarel.VI.Core.Imaging.Plugin;
using Xunit;

namespace Belsarel.VI.Core.Tests.Plugin
{
    public class NamedObjectTests
    {
        // Off Windows, 008 holds the named-object stand-in under the framework's type name.
        static readonly Type SemaphoreType = typeof(MemoryMappedFileAccessor).Assembly.GetType("System.Threading.Semaphore")!;

        static object NewSemaphore(int initialCount, string name) => Activator.CreateInstance(SemaphoreType, initialCount, 1, name)!;

        /// <summary>
        /// Child process: creates a named semaphore and 008's shared memory of the given name, leaves
        /// the semaphore released and ends without disposing either, as a crashed plugin or host does.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 1) return;
            var semaphore = NewSemaphore(0, args[0]);
            SemaphoreType.GetMethod("Release")!.Invoke(semaphore, null);
            _ = new MemoryMappedFileAccessor(args[0], 16, 1000);
            Environment.FailFast("ends without disposing");
        }

        [Fact]
        public void AnAccessWhileAnotherHoldsTheBlockTimesOutAndTouchesNothing()
        {
            string name = Programs.UniqueName("held");
            using var area = new MemoryMappedFileAccessor(name, 16, 200);
            using var line = new Belsarel.VI.Core.Imaging.Plugin.LineCamera.MemoryMappedFileAccessor(name + "Line", 16, 200);
            foreach (var (block, write) in new (string, Action)[] { (name, () => area.Write(new[] { 1 }, 1)), (name + "Line", () => line.Write(new[] { 1 }, 1)) })
            {
                using var other = (IDisposable)SemaphoreType.GetMethod("OpenExisting", new[] { typeof(string) })!.Invoke(null, new object[] { block + "Semaphore" })!;
                Assert.True((bool)SemaphoreType.GetMethod("WaitOne", new[] { typeof(int) })!.Invoke(other, new object[] { 0 })!);
                Assert.Throws<TimeoutException>(write);
                // The holder's release is the only one: the count goes back to its maximum of one.
                SemaphoreType.GetMethod("Release", Type.EmptyTypes)!.Invoke(other, null);
            }
        }

        [Fact]
        public void ObjectsOfACreatorThatEndedWithoutDisposingStartAfresh()
        {
            string name = Programs.UniqueName("orphan");
            var child = Programs.StartDotnet(typeof(NamedObjectTests).Assembly.Location, name);
            Assert.True(child.WaitForExit(30000));
            Assert.NotEqual(0, child.ExitCode);

            var semaphore = (IDisposable)NewSemaphore(0, name);
            try
            {
                // The initial count asked for, not the one the ended creator left.
                Assert.False((bool)SemaphoreType.GetMethod("WaitOne", new[] { typeof(int) })!.Invoke(semaphore, new object[] { 0 })!);
                using var accessor = new MemoryMappedFileAccessor(name, 16, 1000);
            }
            finally { semaphore.Dispose(); }
        }
    }
}
