/*
 * Tests of the local driver's data rules and of the generic cache beneath it. The first two tests
 * load the sample data: written values are checked and refused, and a task moves from one story to
 * another. The last two build cache objects by hand: work item links are matched by their related
 * id, and the tracked values react to each save result. The "Working folder" collection stops
 * xUnit from running these tests in parallel with other tests in that collection.
 */
using System;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;
using Xunit;

namespace ScrumTable.Tests.Local
{
    [Collection("Working folder")]
    public class GenericRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own
        /// fixture, and Dispose releases it when the test ends.
        /// </summary>
        private readonly LocalDriverTests _opened = new LocalDriverTests();

        public void Dispose()
        {
            _opened.Dispose();
        }

        [Fact]
        public void DataObjectsRefuseValuesOfOtherTypesValuesNotAllowedAndUnknownFields()
        {
            IDataContext context = LocalDriverTests.ConnectAndLoad();
            // GetAll returns entries whose Value holds the objects, so SelectMany flattens them
            // before the first task is taken.
            IDataObject task = context.Storage[context.Schema.TaskSchema].GetAll().SelectMany(level => level.Value).First();

            // Each refusal is a different kind: a string for a numeric field, a State outside the
            // allowed values, and a field the schema does not have.
            Assert.Throws<ArgumentException>(() => task["RemainingWork"] = "three");
            Assert.Throws<ArgumentException>(() => task["State"] = "Bogus");
            Assert.Throws<ArgumentException>(() => task["NoSuchField"] = 1);
            IDataObject member = context.Storage[context.Schema.MemberSchema].GetAll().SelectMany(level => level.Value).First();
            // A member's name is a different case: it is read-only, so writing it throws
            // InvalidOperationException instead of ArgumentException.
            Assert.Throws<InvalidOperationException>(() => member["Name"] = "Renamed");
        }

        [Fact]
        public void AssigningAMemberByItsChainAndMovingATaskChangeWhereTheyAreFound()
        {
            IDataContext context = LocalDriverTests.ConnectAndLoad();
            var schema = context.Schema;
            // Single throws unless the sample data holds exactly one member with this name.
            IDataObject bob = context.Storage[schema.MemberSchema].GetAll().SelectMany(level => level.Value).Single(member => (string)member["Name"] == "Bob Keller");
            var storyLevels = context.Storage[schema.UserStorySchema].GetAll().Where(level => level.Value.Count > 0).ToList();
            // A story's chain pairs its entry key with its id. The test picks a story with three
            // tasks to move from and one with a single task to move to, so each count changes
            // visibly.
            ValueChain<string> fromStory = storyLevels.SelectMany(level => level.Value.Select(story => new ValueChain<string>(level.Key, story.Id))).First(chain => context.Storage[schema.TaskSchema].GetAll(chain).Count == 3);
            ValueChain<string> toStory = storyLevels.SelectMany(level => level.Value.Select(story => new ValueChain<string>(level.Key, story.Id))).First(chain => context.Storage[schema.TaskSchema].GetAll(chain).Count == 1);
            IDataObject task = context.Storage[schema.TaskSchema].GetAll(fromStory).First();

            // The member chain takes its bottom from the source story's chain and its top from
            // Bob's id, which the assertion below reads back.
            task["MemberId"] = new ValueChain<string>(fromStory.Bottom, bob.Id);
            context.Storage[schema.TaskSchema].Update(fromStory, task, toStory);

            Assert.Equal(bob.Id, ((ValueChain<string>)task["MemberId"]).Top);
            // Three tasks less the moved one leaves two.
            Assert.Equal(2, context.Storage[schema.TaskSchema].GetAll(fromStory).Count);
            Assert.Contains(context.Storage[schema.TaskSchema].GetAll(toStory), moved => moved.Id == task.Id);
        }

        [Fact]
        public void LinksLoadedByBackEndIdOnlyStayApartByTheItemTheyPointTo()
        {
            var schema = LocalDriverTests.ConnectAndLoad().Schema.TaskSchema;
            var factory = new CacheElementFactory();
            CacheWorkItemType type = factory.CreateWorkItemType(schema.SchemaMappedName, schema, new CacheFieldDefinition[0], factory.CreateWorkflow(factory.CreateTransitions(new[] { "Active" }), schema.State));
            CacheWorkItem item = factory.CreateWorkItem(type, 1, "Story", 1, -1, "Active", string.Empty, string.Empty, null, null,
                new[] { factory.CreateWorkItemLink(20), factory.CreateWorkItemLink(21) }, null, null);

            item.ChildLinks.Add(factory.CreateWorkItemLink(22));
            // This removes link 21 through a new link object with the same related id, so matching
            // is by related id and not by reference.
            item.ChildLinks.Remove(factory.CreateWorkItemLink(21));

            Assert.Equal(new[] { 20, 22 }, item.ChildLinks.Select(link => link.RelatedId));
        }

        [Fact]
        public void MergingASaveKeepsNewerEditsAndAFailedSaveMarksItsChangesAgain()
        {
            var values = new CacheTrackedDictionary();
            values.SetTrackedValue("State", null, "Active");
            values.TrackChange("State", "Closed");
            var saved = new CacheTrackedDictionary();
            saved.ImportValues(values);
            // saved now holds the values as they were sent to save, Closed. Clearing the dirty
            // flag afterwards treats them as in flight.
            values.RemoveDirtyFlag();

            values.TrackChange("State", "InProgress");
            // A Saved result keeps the newer edit, InProgress, and does not overwrite it with the
            // saved Closed.
            values.MergeChanges(saved, new CacheSavePair<object>(null) { State = CacheSavePairState.Saved });
            Assert.Equal("InProgress", values.TryGetTrackedValue<string>("State"));

            values.RemoveDirtyFlag();
            // An Error result marks the values dirty again, so they are sent on the next save.
            values.MergeChanges(saved, new CacheSavePair<object>(null) { State = CacheSavePairState.Error });
            Assert.True(values.IsDirty);

            // An Updated result takes the saved value, Closed, and clears the dirty flag.
            values.MergeChanges(saved, new CacheSavePair<object>(null) { State = CacheSavePairState.Updated });
            Assert.Equal("Closed", values.TryGetTrackedValue<string>("State"));
            Assert.False(values.IsDirty);
        }
    }
}
