/*
 * Lists document notices as summaries and attaches a party to each one. The notice query can be
 * narrowed by import job and by client, then projected and loaded in one database call. Uploader
 * keys are matched first against tracked clients, and only the keys that stay unmatched are then
 * looked up in the registry variants. The response also says whether the notice table itself is
 * empty.
 */
using System.Collections.Immutable;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorApi.Services;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services {
    [Service]
    public class ListNotices {
        private readonly InspectorDbContext _db;

        public ListNotices(InspectorDbContext db) {
            _db = db;
        }

        public class Response {
            public bool IsEmptyArchive { get; set; }
            public List<NoticeSummary> Items { get; set; } = [];
        }

        public class Payload {
            public long? ImportJobId { get; set; }
            public long? ClientId { get; set; }
        }

        /// <summary>
        /// Both filters can be combined; with neither set, every notice is returned.
        /// </summary>
        async public Task<Response> List(Payload payload) {
            var queryableNotices = _db.DocNotices.AsQueryable();

            // A notice passes only if a tracking group message with its id belongs to the
            // requested import job.
            if (payload.ImportJobId.HasValue) {
                queryableNotices =
                    from q in queryableNotices
                    join tgi in _db.TrackingGroupMessages
                        on q.Id equals tgi.MessageId
                    where tgi.ImportJobId == payload.ImportJobId.Value
                    select q;


            }

            // The client is loaded only to read its partner key, which is then compared with each
            // notice's uploader key.
            if (payload.ClientId.HasValue) {
                var client = await _db.TrackedClients.Where(r => r.Id == payload.ClientId.Value).FirstOrDefaultAsync();
                Guard.NullEntity(client, payload.ClientId);
                queryableNotices = queryableNotices
                .Where(r => r.UploaderKey == client!.PartnerKey);
            }

            var messages = await (from r in queryableNotices
            select new NoticeSummary {
                    EmbeddedUploadId = r.EmbeddedUploadId,
                    UploaderKey = r.UploaderKey,
                    ErrorSummary = r.ErrorSummary
                    , MessageId = r.Id
                    , UploadDateTime = r.UploadDateTime
                }
            ).ToListAsync();

            // Party lookups run once per distinct uploader key rather than once per notice.
            var uniquePartyKeys = messages.Select(r => r.UploaderKey).Distinct().ToList();

            var clientParties = await _db.TrackedClients
                .Where(r => uniquePartyKeys.Contains(r.PartnerKey))
                .ToListAsync();

            var missingPartyKeys = uniquePartyKeys.Where(r => clientParties.Any(y => y.PartnerKey == r) is false).ToList();

            // A key can have several variants, and the first one in each group supplies the name
            // and fiscal id.
            var registryPartyVariants = await _db.RegistryPartyVariants
                .Where(r => missingPartyKeys.Contains(r.Key))
                .GroupBy(r => r.Key).Select(
                    r => new {
                        LegalName = r.First().LegalName,
                        PartyKey = r.Key,
                        PartySupplierId = r.First().FiscalId
                    })
                .ToListAsync();

            // The registry list holds only keys with no client match, so client data is used where
            // both sources could apply; notices matching neither source keep Party unset.
            foreach(var summary in messages) {
                var clientParty = clientParties.Where(r => r.PartnerKey == summary.UploaderKey).FirstOrDefault();
                var registryParty = registryPartyVariants.Where(r => r.PartyKey == summary.UploaderKey).FirstOrDefault();

                if(clientParty is not null)
                    summary.Party = new NoticeSummaryParty {
                        FiscalId = clientParty.FiscalId,
                        LegalName = clientParty.Name,
                        PartyKey = clientParty.PartnerKey
                    };

                if(registryParty is not null)
                    summary.Party = new NoticeSummaryParty {
                        FiscalId = registryParty.PartySupplierId,
                        LegalName = registryParty.LegalName,
                        PartyKey = registryParty.PartyKey
                    };

            }

            // AnyAsync runs only when no notices matched, so a filtered empty result still reports
            // false if other notices exist.
            return new Response {
                Items = messages,
                IsEmptyArchive = messages.Count == 0 && !await _db.DocNotices.AnyAsync()
            };
        }
    }
}
