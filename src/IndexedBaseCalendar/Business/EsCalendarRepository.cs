/*
 * Serves calendar event queries from an Elasticsearch index when the caller asks for it and the
 * application has search settings, and otherwise falls back to the database-backed base
 * repository. ListAllAsync and GetAllAsync resolve the settings and call GetAllSearchDocumentAsync
 * for a page of search documents. They then reload the matching events from the base repository by
 * id. The search query is an AND of a field filter from BuildSimpleQuery and an optional text
 * search from BuildTextSearchQuery. Search documents supply only ids and paging figures; the
 * returned event data comes from the base repository.
 */
using GALREVAN.BaseCalendar.Business.Model;
using nest = Nest;
using System.Linq;
using GALREVAN.BaseCalendar.Entities;
using System.Collections.Generic;
using Id = System.Guid;
using System.Threading.Tasks;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Business.Core;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Common;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Cache;
using GALREVAN.SearchService.Business;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.IndexedBaseCalendar.Business
{
    /// <summary>
    /// Overrides the listing methods of the base calendar repository and keeps the base class for
    /// the fallback path and for loading events by id.
    /// </summary>
    public class EsCalendarRepository : GALREVAN.BaseCalendar.Business.CalendarRepository, BaseCalendar.Business.ICalendarRepository
    {
        private readonly IElasticSearchSettingResolver _searchSettingResolver;
        private readonly IEsQueryHelper _esQueryHelper;

        /// <summary>
        /// The database context and cache go to the base class, which handles both the fallback
        /// queries and the final load by id.
        /// </summary>
        public EsCalendarRepository(IElasticSearchSettingResolver elasticSearchSettingResolver, GALREVAN.SearchService.Common.IEsQueryHelper esQueryHelper, CalendarDbContext dataContext, ICacheService cacheService)
            : base(dataContext, cacheService)
        {
            _searchSettingResolver = elasticSearchSettingResolver;
            _esQueryHelper = esQueryHelper;
        }


        public override async Task<IList<CalendarEvent>> ListAllAsync(Id applicationId, CalendarQueryModel queryModel)
        {
            // A null UseSearchEngine counts as false, so only an explicit true reaches the index.
            if (!queryModel.UseSearchEngine.HasValue || !queryModel.UseSearchEngine.Value)
            {
                return await base.ListAllAsync(applicationId, queryModel);
            }

            // Settings are looked up by the application id's string form; a null result means no
            // index is configured, so the database path is used instead of failing.
            var setting = _searchSettingResolver.GetSetting(applicationId.ToString());
            if (setting == null)
            {
                return await base.ListAllAsync(applicationId, queryModel);
            }
            var searchDocuments = await GetAllSearchDocumentAsync(applicationId, queryModel, setting);

            //Convert to schedule event
            return (await ConvertSearchDocumentsToCalendarEventEntities(applicationId, searchDocuments.Content)).ToList();
        }

        public override async Task<GALREVAN.Framework.Common.Pagination<CalendarEvent>> GetAllAsync(Id applicationId, CalendarQueryModel queryModel)
        {
            if (!queryModel.UseSearchEngine.HasValue || !queryModel.UseSearchEngine.Value)
            {
                return await base.GetAllAsync(applicationId, queryModel);
            }

            var setting = _searchSettingResolver.GetSetting(applicationId.ToString());
            if (setting == null)
            {
                return await base.GetAllAsync(applicationId, queryModel);
            }
            var searchDocuments = await GetAllSearchDocumentAsync(applicationId, queryModel, setting);

            //Convert to schedule event
            return new GALREVAN.Framework.Common.Pagination<CalendarEvent>(await ConvertSearchDocumentsToCalendarEventEntities(applicationId, searchDocuments.Content), searchDocuments.TotalRecords, searchDocuments.CurrentPage, searchDocuments.PageSize);
        }

        public virtual async Task<Pagination<SearchDocumentResponseModel>> GetAllSearchDocumentAsync(Id applicationId, CalendarQueryModel queryModel, ElasticSearchSettings settings)
        {
            // A new client is built from the settings on each call; nothing is cached between
            // calls.
            var client = ElasticUtils.BuildClient(settings);
            var query = BuildCalendarSimpleQuery(applicationId, queryModel);
            var sorts = _esQueryHelper.BuildSimpleBaseSorts(queryModel.Sort);
            var request = new nest.SearchRequest<SearchDocumentResponseModel>(ElasticUtils.BuildIndexName(settings))
            {
                Query = query,
                Sort = sorts,
            };
            // The query model goes to GetPagedAsync with the request, and its result provides the
            // Content and paging figures read by both listing methods.
            return await client.GetPagedAsync<SearchDocumentResponseModel>(request, queryModel);
        }

        public virtual nest.QueryContainer BuildCalendarSimpleQuery(Id applicationId, CalendarQueryModel query)
        {
            // NEST treats a null operand of & as absent, so when there is no text search the
            // result is just the filter.
            return BuildSimpleQuery(applicationId, query)
                & BuildTextSearchQuery(query);
        }

        public virtual nest.QueryContainer BuildTextSearchQuery(CalendarQueryModel query)
        {
            // Starting from null lets the first &= yield that clause alone; if neither text input
            // is set, null is returned and dropped by the & in BuildCalendarSimpleQuery.
            nest.QueryContainer res = null;
            var textSearchFields = _esQueryHelper.GetTextSearchFields();
            if (query.ListTextSearch != null && query.ListTextSearch.Any())
            {

                // When both a list search and a full-text search are given, a document must
                // satisfy both.
                res &= _esQueryHelper.BuildListTextSearchQuery(query.ListTextSearch, textSearchFields, 95);
            }

            if (!string.IsNullOrWhiteSpace(query.FullTextSearch))
            {
                res &= _esQueryHelper.BuildFullTextSearchQuery(query.FullTextSearch, textSearchFields, 95);
            }

            return res;
        }

        public virtual nest.QueryContainer BuildSimpleQuery(Id applicationId, CalendarQueryModel queryModel)
        {
            nest.QueryContainer filter = null;
            // Every query requires IsDeleted to be false and an exact match on the application
            // id's keyword sub-field, so results never span applications. Because this filter is
            // always set, the method never returns null.
            filter &= new nest.TermQuery
            {
                Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("IsDeleted")),
                Value = false
            }
            & new nest.TermQuery
            {
                Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.ApplicationId.Suffix("keyword")),
                Value = applicationId
            };


            // Id and ListId are ANDed when both are present, so a document must match the single
            // id and also appear in the list.
            if (queryModel.Id != null)
            {

                filter &= new nest.TermQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.Id.Suffix("keyword")),
                    Value = queryModel.Id.Value
                };
            }

            if (queryModel.ListId != null && queryModel.ListId.Any())
            {
                filter &= _esQueryHelper.BuildListSearchQuery(queryModel.ListId, x => x.Id.Suffix("keyword"));
            }


            if (queryModel.AttendeeId != null)
            {
                // A term query on a multi-valued field matches when any element equals the value,
                // so an event is kept if the attendee appears anywhere in AttendeesList.
                filter &= new nest.TermQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("AttendeesList").Suffix("keyword")),
                    Value = queryModel.AttendeeId.Value
                };
            }



            if (queryModel.OwnerId != null)
            {
                filter &= new nest.TermQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("OwnerId").Suffix("keyword")),
                    Value = queryModel.OwnerId.Value
                };
            }

            // OwnerId and OwnerIds are combined with AND, not merged into one set.
            if (queryModel.OwnerIds != null && queryModel.OwnerIds.Any())
            {
                filter &= _esQueryHelper.BuildListSearchQuery(queryModel.OwnerIds, x => x.AdditionProperties.Suffix("OwnerId").Suffix("keyword"));
            }


            if (queryModel.StartTime != null)
            {
                // A bool query holding only should clauses needs at least one to match, so the
                // event is kept if its start or its end is at or after StartTime. For StartTime
                // 10:00, an event from 08:00 to 11:00 is kept through its end and one from 08:00
                // to 09:00 is dropped.
                var should = new List<nest.QueryContainer>();
                should.Add(new nest.DateRangeQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("StartTime")),
                    GreaterThanOrEqualTo = queryModel.StartTime.Value

                });
                should.Add(new nest.DateRangeQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("EndTime")),
                    GreaterThanOrEqualTo = queryModel.StartTime.Value

                });
                filter &= new nest.BoolQuery
                {
                    Should = should
                };
            }
            if (queryModel.EndTime != null)
            {
                // The mirror check keeps the event if its start or end is at or before EndTime.
                // With StartTime 10:00 and EndTime 12:00, an event from 09:00 to 13:00 passes both
                // checks, because 13:00 is after 10:00 and 09:00 is before 12:00.
                var should = new List<nest.QueryContainer>();
                should.Add(new nest.DateRangeQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("StartTime")),
                    LessThanOrEqualTo = queryModel.EndTime.Value

                });
                should.Add(new nest.DateRangeQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("EndTime")),
                    LessThanOrEqualTo = queryModel.EndTime.Value

                });
                filter &= new nest.BoolQuery
                {
                    Should = should
                };
            }

            if (!string.IsNullOrEmpty(queryModel.Title))
            {
                // Title, Location and Attendees use analyzed match queries, so they match on terms
                // rather than on the exact string.
                filter &= new nest.MatchQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.Title),
                    Query = queryModel.Title
                };
            }


            if (!string.IsNullOrEmpty(queryModel.Location))
            {
                filter &= new nest.MatchQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("Location")),
                    Query = queryModel.Location
                };
            }


            if (!string.IsNullOrEmpty(queryModel.Attendees))
            {
                filter &= new nest.MatchQuery
                {
                    Field = nest.Infer.Field<SearchDocumentResponseModel>(x => x.AdditionProperties.Suffix("Attendees")),
                    Query = queryModel.Attendees
                };
            }



            return filter;
        }

        /// <summary>
        /// Only ids are taken from the search documents; the event entities are read again from the
        /// base repository.
        /// </summary>
        protected virtual Task<IEnumerable<CalendarEvent>> ConvertSearchDocumentsToCalendarEventEntities(Id applicationId, IEnumerable<SearchDocumentResponseModel> searchDocuments)
        {
            // Ids that are not valid Guids, such as "abc", are skipped instead of throwing; the
            // valid ones are parsed a second time in the Select.
            var ids = searchDocuments.Where(x => Id.TryParse(x.Id, out Id id)).Select(x => Id.Parse(x.Id)).ToList();
            return base.ListByIdsAsync(applicationId, ids);
        }
    }
}
