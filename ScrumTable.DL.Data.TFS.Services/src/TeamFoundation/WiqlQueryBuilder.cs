using System;
using System.Collections.Generic;
using System.Text;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    /// <summary>
    /// Represents a provider specific query language (wiql) statement.
    /// </summary>
    /// <remarks>
    /// The TFS wiql syntax looks something like the following:
    /// <code>
    /// SELECT  [System.WorkItemType],
    ///         [System.Rev],
    ///         [Microsoft.VSTS.Scheduling.RemainingWork],
    ///         [ScrumTable.Iteration],
    ///         [ScrumTable.EffortPlanned],
    ///         [ScrumTable.EffortConsumed],
    ///         [System.Title],
    ///         [ScrumTable.Order]
    /// FROM    WorkItems
    /// WHERE   ( [System.WorkItemType] = 'Story' 
    ///   AND [System.Id] = 495 ) 
    ///   OR ( [System.WorkItemType] = 'Task' 
    ///   AND [System.Id] = 496 ) 
    /// ORDER BY [System.Id]
    /// </code>
    /// </remarks>
    public class WiqlQueryBuilder
    {
        #region Constants

        /// <summary>
        /// Describes the link for linking conditions with OR operator.
        /// </summary>
        private const string ConditionOrLink = " OR ";

        /// <summary>
        /// Describes the link for linking conditions with AND operator.
        /// </summary>
        private const string ConditionAndLink = " AND ";

        /// <summary>
        /// Describes work item id search argument.
        /// </summary>
        private const string IdCondition = "[System.Id] = {0}";

        /// <summary>
        /// Describes work item id 'not' search argument.
        /// </summary>
        private const string IdNotCondition = "[System.Id] <> {0}";

        /// <summary>
        /// Describes rev search argument.
        /// </summary>
        private const string RevCondition = "[System.Rev] > {0}";

        /// <summary>
        /// Describes the start operator of a condition boundary.
        /// </summary>
        private const string BoundaryStart = " ( ";

        /// <summary>
        /// Describes the end operator of a condition boundary.
        /// </summary>
        private const string BoundaryEnd = " ) ";

        #endregion

        #region Fields

        /// <summary>
        /// The active query.
        /// </summary>
        private readonly StringBuilder _wiqlQuery = new StringBuilder();

        /// <summary>
        /// Indicates if this condition has any arguments.
        /// </summary>
        private bool _hasCondition;

        #endregion

        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="WiqlQueryBuilder"/> class.
        /// </summary>
        /// <param name="input">
        /// The base query.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        public WiqlQueryBuilder(string input, params object[] arguments)
        {
            PreCondition.AssertNotNullOrEmpty(input, "input");

            // The input is a composite format string; literal braces must be doubled, e.g. "{{"
            // for "{".
            this._wiqlQuery.AppendFormat(input, arguments);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WiqlQueryBuilder"/> class.
        /// </summary>
        public WiqlQueryBuilder()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the amout of characters currently set in this builder.
        /// </summary>
        public int Length
        {
            get
            {
                return this._wiqlQuery.Length;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Combines two queries with an or-condition.
        /// This means: 
        /// Left OR Right.
        /// </summary>
        /// <param name="left">
        /// The left query.
        /// </param>
        /// <param name="right">
        /// The right query.
        /// </param>
        /// <returns>The combined query.</returns>
        public static WiqlQueryBuilder CombineWithOrCondition(WiqlQueryBuilder left, WiqlQueryBuilder right)
        {
            PreCondition.AssertNotNull(left, "left");
            PreCondition.AssertNotNull(right, "right");

            WiqlQueryBuilder newInstance = new WiqlQueryBuilder();
            // If either side is empty the result is empty, not the other side alone; an empty
            // condition makes the combination empty too.
            if (left.Length > 0 && right.Length > 0)
            {
                // Each side is wrapped in parentheses so that OR and AND inside the operands keep
                // their meaning.
                newInstance._wiqlQuery.Append(BoundaryStart);
                newInstance._wiqlQuery.Append(left._wiqlQuery.ToString());
                newInstance._wiqlQuery.Append(BoundaryEnd);
                newInstance._wiqlQuery.Append(ConditionOrLink);
                newInstance._wiqlQuery.Append(BoundaryStart);
                newInstance._wiqlQuery.Append(right._wiqlQuery.ToString());
                newInstance._wiqlQuery.Append(BoundaryEnd);
            }

            return newInstance;
        }

        /// <summary>
        /// Combines two queries with an and-condition.
        /// This means: 
        /// Left AND Right.
        /// </summary>
        /// <param name="left">
        /// The left condition.
        /// </param>
        /// <param name="right">
        /// The right condition.
        /// </param>
        /// <returns>The combined query.</returns>
        public static WiqlQueryBuilder CombineWithAndCondition(WiqlQueryBuilder left, WiqlQueryBuilder right)
        {
            PreCondition.AssertNotNull(left, "left");
            PreCondition.AssertNotNull(right, "right");

            WiqlQueryBuilder newInstance = new WiqlQueryBuilder();
            if (left.Length > 0 && right.Length > 0)
            {
                newInstance._wiqlQuery.Append(BoundaryStart);
                newInstance._wiqlQuery.Append(left._wiqlQuery.ToString());
                newInstance._wiqlQuery.Append(BoundaryEnd);
                newInstance._wiqlQuery.Append(ConditionAndLink);
                newInstance._wiqlQuery.Append(BoundaryStart);
                newInstance._wiqlQuery.Append(right._wiqlQuery.ToString());
                newInstance._wiqlQuery.Append(BoundaryEnd);
            }

            return newInstance;
        }

        /// <summary>
        /// Appends an or-condition to query to evaluate the wanted id.
        /// This means: 
        /// OldCondition OR ID = {id}.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// If toGetValue is not of expected type or field could not be found by name.
        /// Property default field mapping might be wrong or wiql option not fulfilled.
        /// </exception>
        /// <param name="id">The id of the work item to get data for.</param>
        public void AppendIdOrCondition(int id)
        {
            // The first condition gets no link; each later one is preceded by " OR " and a line
            // break.
            if (this._hasCondition == false)
            {
                this._hasCondition = true;
            }
            else
            {
                this._wiqlQuery.AppendLine(ConditionOrLink);
            }

            // The number is formatted with the current culture; a plain int has no group
            // separators, so the WIQL stays valid.
            this._wiqlQuery.AppendFormat(IdCondition, id);
        }

        /// <summary>
        /// Appends an or-condition to query to evaluate the id.
        /// This means: 
        /// OldCondition OR ID <> {id}.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// If toGetValue is not of expected type or field could not be found by name.
        /// Property default field mapping might be wrong or wiql option not fulfilled.
        /// </exception>
        /// <param name="id">The id of the work item not to get data for.</param>
        public void AppendIdOrNotCondition(int id)
        {
            if (this._hasCondition == false)
            {
                this._hasCondition = true;
            }
            else
            {
                this._wiqlQuery.AppendLine(ConditionOrLink);
            }

            this._wiqlQuery.AppendFormat(IdNotCondition, id);
        }

        /// <summary>
        /// Appends an or-condition G {id, revision} to evaluate all items with defined id with revisions later than specified.
        /// This means: 
        /// OldCondition OR ID = {id} AND Revision > {revision}.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// If toGetValue is not of expected type or field could not be found by name.
        /// Property default field mapping might be wrong or wiql option not fulfilled.
        /// </exception>
        /// <param name="id">The id of the work item not to get data for.</param>
        /// <param name="revision">The lower level revision threshold for the id.</param>
        public void AppendIdAndRevisionOrCondition(int id, int revision)
        {
            if (this._hasCondition == false)
            {
                this._hasCondition = true;
            }
            else
            {
                this._wiqlQuery.AppendLine(ConditionOrLink);
            }
            
            // The id and revision are grouped so that AND binds them before the next OR, e.g. " (
            // [System.Id] = 5 AND [System.Rev] > 3 ) ".
            this._wiqlQuery.Append(BoundaryStart);
            this._wiqlQuery.AppendFormat(IdCondition, id);
            this._wiqlQuery.Append(ConditionAndLink);
            this._wiqlQuery.AppendFormat(RevCondition, revision);
            this._wiqlQuery.Append(BoundaryEnd);
        }

        /// <summary>
        /// Appends an or-condition to query to evaluate the passed ids.
        /// This means: 
        /// ... ( ID = {id} ) OR ( ID = {id[x+1]} )
        /// </summary>
        /// <exception cref="NullReferenceException">
        /// If toGetValues is not defined.
        /// </exception>
        /// <param name="id">
        /// The id to Add.
        /// </param>
        public void AppendIdOrConditions(IEnumerable<int> id)
        {
            PreCondition.AssertNotNull(id, "id");

            // An empty sequence adds nothing and leaves the builder without a condition.
            id.ForEach(this.AppendIdOrCondition);
        }

        /// <summary>
        /// Appends an or-condition to query to evaluate the passed ids.
        /// This means: 
        /// ... ( ID = {id} ) OR ( ID = {id[x+1]} )
        /// </summary>
        /// <exception cref="NullReferenceException">
        /// If toGetValues is not defined.
        /// </exception>
        /// <param name="conditions">
        /// The conditions to add.
        /// </param>
        /// <param name="conditionFormat">
        /// The format of the condition.
        /// </param>
        public void AppendOrConditions<T>(IEnumerable<T> conditions, string conditionFormat = null)
        {
            // All conditions are ORed; without a format each is appended by its ToString value, so
            // the caller is responsible for quoting and escaping.
            PreCondition.AssertNotNull(conditions, "conditions");
            foreach (T condition in conditions)
            {
                if (this._hasCondition == false)
                {
                    this._hasCondition = true;
                }
                else
                {
                    this._wiqlQuery.AppendLine(ConditionOrLink);
                }

                if (!string.IsNullOrEmpty(conditionFormat))
                {
                    // The format receives the condition as {0}, e.g. "[System.Id] = {0}" with 7
                    // gives "[System.Id] = 7".
                    this._wiqlQuery.AppendFormat(conditionFormat, condition);
                }
                else
                {
                    this._wiqlQuery.Append(condition);
                }
            }
        }

        /// <summary>
        /// Invokes string.ToString().
        /// </summary>
        /// <returns>
        /// The query string.
        /// </returns>
        public override string ToString()
        {
            return this._wiqlQuery.ToString();
        }
        #endregion
    }
}
