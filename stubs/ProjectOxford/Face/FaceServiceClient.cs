// Stand-in for Microsoft.ProjectOxford.Face.FaceServiceClient (the Azure Face API client). No face detector
// is at hand, so this is a plain in-process service: every image that decodes (SkiaSharp) holds one face, the
// centred square of half its shorter side, known by a 64-bit average hash of that square. Faces whose hashes
// differ in at most 10 bits are the same face. Person groups live for the process, as they would in the cloud.
using Microsoft.ProjectOxford.Face.Contract;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Microsoft.ProjectOxford.Face
{
    /// <summary>
    /// Every error here is an InvalidOperationException whose message starts with the service's
    /// error code. The library instead throws FaceAPIException, which carries the code and message
    /// separately.
    /// </summary>
    public class FaceServiceClient
    {
        const int MaxBitsApart = 10;

        class PersonEntry { public string Name; public List<ulong> Faces = new List<ulong>(); }
        class PersonGroup
        {
            public Dictionary<Guid, PersonEntry> Persons = new Dictionary<Guid, PersonEntry>();
            /// <summary>Faces as of the last training; identify sees only these.</summary>
            public List<(Guid PersonId, ulong Hash)> Trained;
        }

        static readonly object Gate = new object();
        /// <summary>
        /// Face IDs stay valid for the life of the process. The service forgets a detected face ID
        /// 24 hours after detection.
        /// </summary>
        static readonly Dictionary<Guid, ulong> DetectedFaces = new Dictionary<Guid, ulong>();
        static readonly Dictionary<string, PersonGroup> Groups = new Dictionary<string, PersonGroup>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The key and address of the cloud service are not needed here.</summary>
        public FaceServiceClient(string subscriptionKey, string apiRoot)
        {
        }

        public async Task<Contract.Face[]> DetectAsync(Stream imageStream, bool returnFaceId = true, bool returnFaceLandmarks = false,
            IEnumerable<FaceAttributeType> returnFaceAttributes = null)
        {
            if (imageStream == null) throw new ArgumentNullException(nameof(imageStream));
            var buffer = new MemoryStream();
            await imageStream.CopyToAsync(buffer);
            using var data = SKData.CreateCopy(buffer.ToArray());
            using var codec = SKCodec.Create(data);
            using var bitmap = codec == null ? null : SKBitmap.Decode(codec);
            if (bitmap == null) return new Contract.Face[0];

            int side = Math.Min(bitmap.Width, bitmap.Height) / 2;
            var rectangle = new FaceRectangle { Left = (bitmap.Width - side) / 2, Top = (bitmap.Height - side) / 2, Width = side, Height = side };
            var face = new Contract.Face { FaceRectangle = rectangle };
            if (returnFaceId)
            {
                face.FaceId = Guid.NewGuid();
                lock (Gate) DetectedFaces[face.FaceId] = AverageHash(bitmap, rectangle);
            }
            if (returnFaceAttributes != null)
                face.FaceAttributes = new FaceAttributes { Glasses = Contract.Glasses.NoGlasses, Accessories = new Accessory[0] };
            return new[] { face };
        }

        /// <summary>Average hash: the square sampled on a 64x64 grid, averaged into 8x8 cells; a bit is set
        /// for each cell brighter than the mean of all cells.</summary>
        static ulong AverageHash(SKBitmap bitmap, FaceRectangle r)
        {
            var cells = new double[64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    var c = bitmap.GetPixel(r.Left + (2 * x + 1) * r.Width / 128, r.Top + (2 * y + 1) * r.Height / 128);
                    cells[y / 8 * 8 + x / 8] += 0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue;
                }
            double mean = cells.Average();
            ulong hash = 0;
            for (int i = 0; i < 64; i++)
                if (cells[i] > mean) hash |= 1UL << i;
            return hash;
        }

        static ulong HashOf(Guid faceId)
        {
            lock (Gate)
            {
                if (!DetectedFaces.TryGetValue(faceId, out var hash)) throw Fail("FaceNotFound", $"Face {faceId} is not found.");
                return hash;
            }
        }

        static int BitsApart(ulong a, ulong b) => BitOperations.PopCount(a ^ b);

        static Exception Fail(string code, string message) => new InvalidOperationException(code + ": " + message);

        static PersonGroup GroupOf(string personGroupId)
        {
            if (!Groups.TryGetValue(personGroupId ?? "", out var group))
                throw Fail("PersonGroupNotFound", $"Person group '{personGroupId}' is not found.");
            return group;
        }

        static PersonEntry PersonOf(PersonGroup group, Guid personId)
        {
            if (!group.Persons.TryGetValue(personId, out var person)) throw Fail("PersonNotFound", $"Person {personId} is not found.");
            return person;
        }

        public Task<VerifyResult> VerifyAsync(Guid faceId1, Guid faceId2)
        {
            ulong a = HashOf(faceId1), b = HashOf(faceId2);
            return Task.FromResult(new VerifyResult { IsIdentical = BitsApart(a, b) <= MaxBitsApart });
        }

        public Task CreatePersonGroupAsync(string personGroupId, string name)
        {
            // Any non-empty ID is accepted, and later lookups ignore case. The service accepts
            // only lowercase letters, digits, '-' and '_' in a person group ID.
            if (string.IsNullOrEmpty(personGroupId)) throw Fail("BadArgument", "Person group ID is invalid.");
            lock (Gate)
            {
                if (Groups.ContainsKey(personGroupId)) throw Fail("PersonGroupExists", "Person group already exists.");
                Groups[personGroupId] = new PersonGroup();
            }
            return Task.CompletedTask;
        }

        public Task<CreatePersonResult> CreatePersonAsync(string personGroupId, string name)
        {
            var id = Guid.NewGuid();
            lock (Gate) GroupOf(personGroupId).Persons[id] = new PersonEntry { Name = name };
            return Task.FromResult(new CreatePersonResult { PersonId = id });
        }

        public async Task AddPersonFaceAsync(string personGroupId, Guid personId, Stream imageStream)
        {
            lock (Gate) PersonOf(GroupOf(personGroupId), personId);
            var faces = await DetectAsync(imageStream);
            if (faces.Length != 1) throw Fail("InvalidImage", "There is no face detected in the image.");
            lock (Gate) PersonOf(GroupOf(personGroupId), personId).Faces.Add(DetectedFaces[faces[0].FaceId]);
        }

        /// <summary>
        /// Training is finished when this returns. The service trains in the background, and its
        /// training status must be polled before identify sees newly added faces.
        /// </summary>
        public Task TrainPersonGroupAsync(string personGroupId)
        {
            lock (Gate)
            {
                var group = GroupOf(personGroupId);
                group.Trained = group.Persons.SelectMany(p => p.Value.Faces.Select(h => (p.Key, h))).ToList();
            }
            return Task.CompletedTask;
        }

        public Task<IdentifyResult[]> IdentifyAsync(string personGroupId, Guid[] faceIds, int maxNumOfCandidatesReturned = 1)
        {
            if (faceIds == null || faceIds.Length == 0) throw Fail("BadArgument", "Face ID list is empty.");
            List<(Guid PersonId, ulong Hash)> trained;
            lock (Gate) trained = GroupOf(personGroupId).Trained ?? throw Fail("PersonGroupNotTrained", "Person group not trained.");
            var results = faceIds.Select(id =>
            {
                ulong hash = HashOf(id);
                var candidates = trained.GroupBy(t => t.PersonId, t => BitsApart(t.Hash, hash))
                    .Where(g => g.Min() <= MaxBitsApart).OrderBy(g => g.Min()).Take(maxNumOfCandidatesReturned)
                    .Select(g => new Candidate { PersonId = g.Key }).ToArray();
                return new IdentifyResult { Candidates = candidates };
            }).ToArray();
            return Task.FromResult(results);
        }

        public Task<Person> GetPersonAsync(string personGroupId, Guid personId)
        {
            lock (Gate)
            {
                var person = PersonOf(GroupOf(personGroupId), personId);
                return Task.FromResult(new Person { PersonId = personId, Name = person.Name });
            }
        }
    }
}
