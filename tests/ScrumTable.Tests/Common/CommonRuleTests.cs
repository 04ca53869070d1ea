/*
 * Checks the shared helpers of ScrumTable.Common: value chains, text conversion of stored values,
 * argument preconditions, keyed handler collections and folder creation. Each test builds its own
 * objects, and only the last one touches disk, using a uniquely named temp folder that it deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;
using ScrumTable.Common.FileSystem;
using Xunit;

namespace ScrumTable.Tests.Common
{
    public class CommonRuleTests
    {
        [Fact]
        public void ValueChainsLeadFromBottomToTopAndCompareByValue()
        {
            var chain = new ValueChain<string>("project", "sprint", "story");

            Assert.Equal("project", chain.Bottom);
            Assert.Equal("story", chain.Top);
            // ParentChain drops the top value, so project/sprint/story gives project/sprint;
            // SubChain(1) starts at index 1, and SubChain(0, 2) takes two values from index 0.
            Assert.Equal(new ValueChain<string>("project", "sprint"), chain.ParentChain);
            Assert.Equal(new ValueChain<string>("sprint", "story"), chain.SubChain(1));
            Assert.Equal(new ValueChain<string>("project", "sprint"), chain.SubChain(0, 2));
            // A parent chain plus one more value equals, by value with ==, the same three values
            // given as a list.
            Assert.True(chain == new ValueChain<string>(new ValueChain<string>("project", "sprint"), "story"));
            Assert.Null(ValueChain<string>.Empty.Bottom);
            Assert.True(ValueChain<string>.IsNullOrEmpty(new ValueChain<string>()));
            Assert.NotEqual<ValueChain<string>>(new MultiValueChain<string>(new[] { chain }), chain);
        }

        [Fact]
        public void StoredTextsReadBackAsTheirValues()
        {
            var date = new DateTime(2026, 11, 2, 8, 30, 0);
            var teams = new MultiValueChain<string>(new[] { new ValueChain<string>("1", "2"), new ValueChain<string>("1", "3") });

            Assert.Equal(date, ObjectUtil.ConvertFromString(ObjectUtil.ConvertToString(date), typeof(DateTime)));
            Assert.Equal(0.5, ObjectUtil.ConvertFromString(ObjectUtil.ConvertToString(0.5), typeof(double)));
            // Multi-value text converted with the single ValueChain type comes back as a value
            // equal to the multi-value chain that was written out.
            Assert.Equal(teams, ObjectUtil.ConvertFromString(ObjectUtil.ConvertToString(teams), typeof(ValueChain<string>)));
            Assert.IsNotType<MultiValueChain<string>>(ObjectUtil.ConvertFromString("1/2", typeof(ValueChain<string>)));
            // Empty text gives null even for int, not 0.
            Assert.Null(ObjectUtil.ConvertFromString("", typeof(int)));
            Assert.Equal("file.png", ObjectUtil.ConvertFromString("file.png", typeof(Uri)).ToString());
            // For values the predicate accepts, the given converter's text replaces the usual
            // conversion.
            Assert.Equal("converted", ObjectUtil.ConvertToString(new Uri("http://host/"), value => value is Uri, value => "converted"));
            object result;
            Assert.False(ObjectUtil.TryChangeType("abc", typeof(int), out result));
        }

        [Fact]
        public void PreConditionsRejectNullEmptyAndValuesOutsideTheirRange()
        {
            Assert.Throws<ArgumentNullException>(() => PreCondition.AssertNotNull(null, "value"));
            Assert.Throws<ArgumentNullOrEmptyException>(() => PreCondition.AssertNotNullOrEmpty("", "value"));
            // The bounds are exclusive: with -1 and 3 the value 0 passes, while -1 and 3
            // themselves throw.
            PreCondition.AssertInRange(-1, 3, 0, "index");
            Assert.Throws<ArgumentOutOfRangeException>(() => PreCondition.AssertInRange(-1, 3, -1, "index"));
            Assert.Throws<ArgumentOutOfRangeException>(() => PreCondition.AssertInRange(-1, 3, 3, "index"));
            Assert.Throws<ArgumentException>(() => PreCondition.AssertTrue(false, "message"));
        }

        [Fact]
        public void HandlersAreFiredByKeyUntilRemovedAndDisposedObjectsRefuseWork()
        {
            var handlers = new DelegateHandlerCollection<EventHandler>();
            var fired = new List<string>();
            EventHandler first = (sender, e) => fired.Add("first");
            handlers.Add("key", first);
            handlers.Add("key", (sender, e) => fired.Add("second"));

            // Both handlers under key run on the first fire; after first is removed only second
            // runs, which gives the recorded order first, second, second.
            handlers.Fire("key", this, EventArgs.Empty);
            Assert.True(handlers.Remove("key", first));
            Assert.False(handlers.TryFire("other", this, EventArgs.Empty));
            handlers.Fire("key", this, EventArgs.Empty);
            Assert.Equal(new[] { "first", "second", "second" }, fired);

            // Dispose drops all handlers, so HasEvents is false even for key.
            handlers.Dispose();
            Assert.True(handlers.IsDisposed);
            Assert.False(handlers.HasEvents("key"));
        }

        [Fact]
        public void AFolderIsFilledOnlyWhenItIsCreated()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            int fills = 0;

            DirectoryUtil.EnsureExistsFrom(folder, created => ++fills);
            // The callback runs only when the folder is created, so the second call on the now
            // existing folder leaves fills at 1.
            DirectoryUtil.EnsureExistsFrom(folder, created => ++fills);

            Assert.Equal(1, fills);
            Directory.Delete(folder);
        }
    }
}
