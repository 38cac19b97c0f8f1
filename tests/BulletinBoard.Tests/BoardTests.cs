/*
 * Checks three plain pieces the board rests on: UndoStack with a fixed capacity, CheckVersion
 * comparing a board XML's version attribute with BoardXml.CURRENT_VERSION, and ModifyMark stamping
 * layout elements with user and time marks that ModifyInfo reads back. Command writes every
 * callback the stack makes into a shared log list. The undo tests then assert which commands were
 * undone, redone or released, and in what order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using BulletinBoard.Share;
using BulletinBoard.Undo;
using BulletinBoard.XmlSpec;
using Xunit;

// The board itself is a WPF Canvas (as are its InkBoard and GadgetBase): these tests reach the
// plain parts it rests on, the undo stack, the version rule of BoardDeserialize and the modify
// marks of a shared board's XML.
public class BoardTests
{
    /// <summary>
    /// Each callback adds one line, tagged with Name, to the shared Log. The two Delete methods are
    /// logged apart, so a test can see which stack released the command.
    /// </summary>
    class Command : IUndoCommand
    {
        public List<string> Log;
        public string Name;
        public void Undo() { Log.Add("undo " + Name); }
        public void Redo() { Log.Add("redo " + Name); }
        public void DeleteFromUndoStack() { Log.Add("drop undo " + Name); }
        public void DeleteFromRedoStack() { Log.Add("drop redo " + Name); }
    }

    [Fact]
    public void UndoStackKeepsSixCommandsAndFreesTheOldest()
    {
        var log = new List<string>();
        // With capacity 6, pushing c7 pushes c1 off the bottom and calls its DeleteFromUndoStack.
        // That is the only log line once the loop ends.
        var stack = new UndoStack(6);
        for (int i = 1; i <= 7; i++)
        {
            stack.Push(new Command { Log = log, Name = "c" + i });
        }
        Assert.Equal(new[] { "drop undo c1" }, log);
        // Six undos walk from c7 down to c2. The seventh finds the stack empty and returns false
        // without calling any command, so the last line stays "undo c2".
        for (int i = 0; i < 6; i++)
        {
            Assert.True(stack.Undo());
        }
        Assert.False(stack.Undo());
        Assert.Equal("undo c2", log[log.Count - 1]);
    }

    [Fact]
    public void NewCommandAfterUndoForgetsTheRedo()
    {
        var log = new List<string>();
        var stack = new UndoStack(6);
        stack.Push(new Command { Log = log, Name = "a" });
        stack.Push(new Command { Log = log, Name = "b" });
        // Undo moves b to the redo side. Pushing c then drops b from there ("drop redo b"), so
        // Redo has nothing left to return.
        stack.Undo();
        stack.Push(new Command { Log = log, Name = "c" });
        Assert.False(stack.Redo());
        // Clear releases what is still on the undo stack, and the expected log shows a before c.
        // The whole log also proves that c's push never called anything on a.
        stack.Clear();
        Assert.Equal(new[] { "undo b", "drop redo b", "drop undo a", "drop undo c" }, log);
    }

    [Fact]
    public void BoardOfNewerVersionIsRefused()
    {
        // "1.7" counting as Newer while "1.6" is Equal pins the current version at 1.6. A board
        // with no version attribute gives Unknown, not an exception.
        Assert.Equal(CheckVersion.CheckVersionResult.Newer,
            CheckVersion.Check(XElement.Parse("<Board version='1.7'/>"), "version", BoardXml.CURRENT_VERSION));
        Assert.Equal(CheckVersion.CheckVersionResult.Equal,
            CheckVersion.Check(XElement.Parse("<Board version='1.6'/>"), "version", BoardXml.CURRENT_VERSION));
        Assert.Equal(CheckVersion.CheckVersionResult.Unknown,
            CheckVersion.Check(XElement.Parse("<Board/>"), "version", BoardXml.CURRENT_VERSION));

        // Under a culture whose decimal separator is a comma, 1.10 still reads as one point one.
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // Older against 1.6 holds only if the point is taken as the decimal separator: 1.1 < 1.6.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.Equal(CheckVersion.CheckVersionResult.Older,
                CheckVersion.Check(XElement.Parse("<Board version='1.10'/>"), "version", BoardXml.CURRENT_VERSION));
        }
        finally
        {
            // Restored in finally so that a failed assert cannot leave later tests on this thread
            // running under de-DE.
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SavedBoardMarksOnlyChangedPartsWithThisUser()
    {
        var other = Guid.NewGuid();
        var me = Guid.NewGuid();
        // The recorded state: another user saved the layout at time 100 with X=10.
        var recorded = new ModifyInfo(XElement.Parse(
            "<Layout ModifiedUser='" + other + "' ModifiedTime='100'><X>10</X></Layout>"));

        var same = XElement.Parse("<Layout><X>10</X></Layout>");
        // The arguments are the element, the record, true, this user and time 200. same matches
        // the record, so it keeps the other user and time 100. moved (X=20) gets this user and
        // 200. fresh, with no record, is stamped as new.
        ModifyMark.Mark(same, recorded, true, me, 200);
        var moved = XElement.Parse("<Layout><X>20</X></Layout>");
        ModifyMark.Mark(moved, recorded, true, me, 200);
        var fresh = XElement.Parse("<Layout><X>30</X></Layout>");
        ModifyMark.Mark(fresh, null, true, me, 200);

        var sameInfo = new ModifyInfo(same);
        Assert.Equal(other, sameInfo.ModifiedUserGuid);
        Assert.Equal(100, sameInfo.ModifiedTime);
        // False here because the marks copied onto the unchanged element are the recorded ones.
        Assert.False(recorded.IsModifiedByUserInfo(sameInfo));
        Assert.Equal(me, new ModifyInfo(moved).ModifiedUserGuid);
        Assert.Equal(200, new ModifyInfo(moved).ModifiedTime);
        Assert.Equal(me, new ModifyInfo(fresh).ModifiedUserGuid);
    }

    [Fact]
    public void SyncedBoardTakesTheMergedMarksAsTheyAre()
    {
        var other = Guid.NewGuid();
        var merged = new ModifyInfo(XElement.Parse(
            "<Layout ModifiedUser='" + other + "' ModifiedTime='100'><X>10</X></Layout>"));
        // The board already shows the remote layout, which the local record does not have.
        var remoteLayout = XElement.Parse("<Layout><X>99</X></Layout>");
        // With false the element is not compared with the record. The merged marks are copied as
        // they are, even though X differs (99 against 10), so the new guid and time 200 are
        // ignored.
        ModifyMark.Mark(remoteLayout, merged, false, Guid.NewGuid(), 200);
        Assert.Equal(other, new ModifyInfo(remoteLayout).ModifiedUserGuid);
        Assert.Equal(100, new ModifyInfo(remoteLayout).ModifiedTime);
    }
}
