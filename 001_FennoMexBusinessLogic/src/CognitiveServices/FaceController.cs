/*
 * Wraps a Face API client to register people in a per-client person group, add training faces to
 * them, and run several kinds of face checks on image streams. RegisterPerson keeps the new
 * person's id in the static PeopleGroup.PersonId, and TrainPerson reuses that id, so registration
 * must come first in a process. ExcecuteFacialRecognition and ExecuteLiveDetection report only
 * through the static FaceRecognitionModel. ExecuteFaceDetection, ExecuteFacialAuthetication and
 * ExecuteFaceMatch return a ResponseModel. Four of the methods share one IsBusy flag per instance,
 * and any of them returns at once while another of the four is running.
 */
using FennoMex.BusinessLogic.CognitiveServices.Models;
using FennoMex.ServiceModel.Model.Base;
using Microsoft.ProjectOxford.Face;
using Microsoft.ProjectOxford.Face.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FennoMex.BusinessLogic.CognitiveServices
{
    public class FaceController
    {
        #region Properties
        /// <summary>
        /// Set by ExcecuteFacialRecognition, ExecuteLiveDetection, ExecuteFacialAuthetication and
        /// ExecuteFaceMatch once they pass their busy check, and cleared in their finally blocks. A
        /// call that finds it set returns immediately and touches no shared state.
        /// </summary>
        private bool IsBusy { get; set; }
        /// <summary>
        /// One client is created in the constructor and used by every method; each awaited call on
        /// it is a round trip to the remote Face API.
        /// </summary>
        private FaceServiceClient pFaceServiceClient { get; set; }
        public Microsoft.ProjectOxford.Face.Contract.Face[] FacesDetacted { get; set; }
        #endregion

        #region Constructors
        public FaceController()
        {
            pFaceServiceClient = new FaceServiceClient("YOUR_FACE_API_SUBSCRIPTION_KEY", "https://northeurope.api.cognitive.microsoft.com/face/v1.0");
        }


        #endregion


        /// <summary>
        /// Register person in the people group
        /// </summary>
        /// <returns></returns>
        public async Task RegisterPerson(string _emailAddress, Stream _image)
        {
            try
            {
                // Group creation is tried on every registration and any error from it is ignored,
                // so registration goes on when the group already exists.
                try
                {
                    await pFaceServiceClient.CreatePersonGroupAsync(PeopleGroup.PeopleGroupId.ToLower(), PeopleGroup.PeopleGroupName);
                }
                catch (Exception)
                {
                }
                // The person is named by the email address; ExecuteFacialAuthetication later
                // compares a matched person's name with Shared.EOEmail, so this naming is what
                // lets that check succeed.
                var createPersonResult = await pFaceServiceClient.CreatePersonAsync(PeopleGroup.PeopleGroupId.ToLower(), _emailAddress);
                // Kept in static state so TrainPerson can add further faces to this same person;
                // each new registration overwrites it.
                PeopleGroup.PersonId = createPersonResult.PersonId;
                await pFaceServiceClient.AddPersonFaceAsync(PeopleGroup.PeopleGroupId, PeopleGroup.PersonId, _image);
                // Training runs after the face is added, so later identify calls can take the new
                // face into account.
                await pFaceServiceClient.TrainPersonGroupAsync(PeopleGroup.PeopleGroupId);
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception carrying only the message; the original exception
                // type and stack trace are not passed on.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Add a face to the registered person and train the people group
        /// </summary>
        /// <returns></returns>
        public async Task TrainPerson(Stream _image)
        {
            // Uses the PersonId left by the last RegisterPerson in this process; before any
            // registration it is Guid.Empty, the static field's default. Exceptions here propagate
            // unchanged.
            await pFaceServiceClient.AddPersonFaceAsync(PeopleGroup.PeopleGroupId, PeopleGroup.PersonId, _image);
            await pFaceServiceClient.TrainPersonGroupAsync(PeopleGroup.PeopleGroupId);
        }

        /// <summary>
        /// Excecute face detection
        /// </summary>
        /// <returns></returns>
        public async Task ExcecuteFacialRecognition(Stream _image)
        {
            // A call made while another detection is running returns at once and leaves
            // FaceRecognitionModel as the earlier run left it.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            Microsoft.ProjectOxford.Face.Contract.Face[] faces = null;
            Guid[] faceIds = null;
            IdentifyResult[] results = null;
            Guid PersonId = Guid.NewGuid();
            Microsoft.ProjectOxford.Face.Contract.Person person = null;

            try
            {

                // Reset before any remote call, so every early return below leaves these false and
                // the placeholder names in place unless a later step has set them.
                FaceRecognitionModel.FaceDetected = false;
                FaceRecognitionModel.FaceIdentified = false;
                FaceRecognitionModel.FaceRetrieved = false;
                FaceRecognitionModel.SeveralFacesDetected = false;

                FaceRecognitionModel.PersonId = default(Guid);
                FaceRecognitionModel.FirstName = "Sample Text";
                FaceRecognitionModel.LastName = "Sample Text";


                try
                {
                    // The second argument can be set to true to see eyes position in the result
                    faces = await pFaceServiceClient.DetectAsync(_image);

                    // Zero faces returns with FaceDetected still false. Two or more faces set
                    // SeveralFacesDetected and return. Identification only runs on exactly one
                    // face.
                    if (faces == null || faces.Length < 1)
                    {
                        // No face detected on the picture taken.
                        return;
                    }
                    else if (faces.Length > 1)
                    {
                        //More than 1 face detected.
                        FaceRecognitionModel.SeveralFacesDetected = true;
                        return;
                    }

                    // With exactly one face, this yields a one-element id array for the identify
                    // call.
                    faceIds = (from item in faces select item.FaceId).ToArray();

                    FaceRecognitionModel.FaceDetected = true;
                    FaceRecognitionModel.SeveralFacesDetected = false;
                }
                catch (Exception)
                {
                    // A failed detection call is swallowed: the method completes normally and the
                    // caller sees only FaceDetected false.
                    FaceRecognitionModel.FaceDetected = false;
                    return;
                }

                #region Identify Result
                try
                {
                    // Identifies against the current client's group; only the first result's first
                    // candidate is used.
                    results = await pFaceServiceClient.IdentifyAsync(PeopleGroup.PeopleGroupId, faceIds);


                    if (results == null || results.Length < 1)
                    {
                        FaceRecognitionModel.FaceIdentified = false;
                        return;
                    }

                    // If the result has no candidates, this index throws; the catch below then
                    // leaves FaceIdentified false.
                    PersonId = results[0].Candidates[0].PersonId;
                    FaceRecognitionModel.FaceIdentified = true;
                }
                catch (Exception)
                {
                    FaceRecognitionModel.FaceIdentified = false;
                    return;
                }

                #endregion

                #region Person
                try
                {
                    person = await pFaceServiceClient.GetPersonAsync(PeopleGroup.PeopleGroupId, PersonId);

                    if (person == null)
                    {
                        FaceRecognitionModel.FaceRetrieved = false;
                        return;
                    }

                    FaceRecognitionModel.FaceRetrieved = true;
                    FaceRecognitionModel.PersonId = person.PersonId;
                    // The name is split on '|': "Ann|Lee" gives FirstName "Ann" and LastName
                    // "Lee". A name without '|' throws on index 1, and the catch then sets
                    // FaceRetrieved false while PersonId and FirstName keep the values just
                    // written.
                    FaceRecognitionModel.FirstName = (person.Name.Split('|')[0]).ToString();
                    FaceRecognitionModel.LastName = (person.Name.Split('|')[1]).ToString();

                    return;
                }
                catch (Exception)
                {
                    FaceRecognitionModel.FaceRetrieved = false;
                    return;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The inner blocks catch every exception from the remote calls, so this rethrow
                // only sees failures from the resets above.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on every path past the busy check, including the early returns inside the
                // inner try blocks, so the flag is cleared after each run.
                IsBusy = false;
            }
        }

        public async Task<ResponseModel<FaceDetectionModel>> ExecuteFaceDetection(Stream imageStream, string ValidationMessage = "")
        {
            try
            {
                // ValidationMessage is a by-value parameter, so clearing it here and setting it in
                // the catch never reaches the caller. Errors travel back only inside the returned
                // ResponseModel.
                ValidationMessage = string.Empty;
                // A null stream returns null rather than an error response, so callers must check
                // for null as well as for failure.
                if (imageStream == null)
                {
                    return null;
                }

                FaceDetectionModel faceDetectionModel = new FaceDetectionModel();

                // The service returns only the attributes listed here, and these are the ones
                // copied into the model below.
                IEnumerable<FaceAttributeType> faceAttributes = new List<FaceAttributeType>()
                {
                    FaceAttributeType.Accessories, FaceAttributeType.Age, FaceAttributeType.Glasses, FaceAttributeType.Gender, FaceAttributeType.Smile
                };

                // The second argument can be set to true to see eyes position in the result
                Microsoft.ProjectOxford.Face.Contract.Face[] faces = await pFaceServiceClient.DetectAsync(imageStream, true, false, faceAttributes);

                // A null result, an empty array and several faces each give their own error
                // message; only a single face goes on.
                if (faces == null)
                {
                    // No face detected on the picture taken.
                    return new ResponseModel<FaceDetectionModel>("Unable to run facial detection on the taken picture");
                }
                else if (faces.Length < 1)
                {
                    //.Client need to retake the picture as there was no faces detected .
                    return new ResponseModel<FaceDetectionModel>("No faces were returned in the picture that was taken");
                }
                else if (faces.Length > 1)
                {
                    //More than 1 face detected.
                    return new ResponseModel<FaceDetectionModel>("Too many faces were detected in the picture taken.");
                }
                // The loop runs once, since exactly one face remains. It copies that face's
                // rectangle into FaceRectangleModel, which is not part of the returned model.
                foreach (Microsoft.ProjectOxford.Face.Contract.Face face in faces)
                {
                    FaceRectangle faceRectangle = face.FaceRectangle;
                    FaceRectangleModel.Y = face.FaceRectangle.Top;
                    FaceRectangleModel.X = face.FaceRectangle.Left;
                    FaceRectangleModel.Width = face.FaceRectangle.Width;
                    FaceRectangleModel.Height = face.FaceRectangle.Height;
                    FaceLandmarks landmarks = face.FaceLandmarks; // Needed to see the Eyes, nose etc.
                    
                }
                faceDetectionModel.FacesDetected = true;
                // Always 1 here, given the checks above.
                faceDetectionModel.NumberOfFacesDetected = faces.Length;
                faceDetectionModel.FaceId = faces[0].FaceId;

                // Attributes are read from the one face: Age and Smile become numeric strings,
                // Glasses becomes the enum name, and Gender is copied as it is.
                var face1Attribute = faces[0].FaceAttributes;
                if (face1Attribute != null)
                {
                    faceDetectionModel.Smile = face1Attribute.Smile.ToString();
                    faceDetectionModel.Gender = face1Attribute.Gender;
                    faceDetectionModel.Glasses = face1Attribute.Glasses.ToString();
                    faceDetectionModel.Age = face1Attribute.Age.ToString();
                    faceDetectionModel.Accessories = new List<FaceDetectionAccessory>();
                    // Each accessory keeps its type name and its confidence as text.
                    foreach (var accessory in face1Attribute.Accessories)
                    {
                        faceDetectionModel.Accessories.Add(new FaceDetectionAccessory()
                        {
                            Type = accessory.Type.ToString(),
                            Confidence = accessory.Confidence.ToString()
                        });
                    }
                }
                else
                {
                    // Both branches set a non-null Accessories list, so callers can enumerate it
                    // without a null check.
                    faceDetectionModel.Accessories = new List<FaceDetectionAccessory>();
                }

                return new ResponseModel<FaceDetectionModel>(faceDetectionModel, new Result() { Error = string.Empty, Success = true });

            }
            catch (Exception ex)
            {                
                // Every exception, including service errors from DetectAsync, becomes an error
                // response instead of being thrown, unlike ExecuteFacialAuthetication and
                // ExecuteFaceMatch, which rethrow.
                ValidationMessage = ex.Message;
                return new ResponseModel<FaceDetectionModel>(ValidationMessage);
            }
        }

        public async Task ExecuteLiveDetection(Stream _image)
        {

            Guid PersonId = default(Guid);
            // A call turned away here leaves the live-detection fields as the running call sets
            // them.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            Microsoft.ProjectOxford.Face.Contract.Face[] faces = null;
            Guid[] faceIds = null;


            Microsoft.ProjectOxford.Face.Contract.Person person = null;

            try
            {
                // Cleared first, so a failed call never reports the matches of an earlier one.
                FaceRecognitionModel.LiveDetectionNames = string.Empty;
                FaceRecognitionModel.LiveDetectionSuccess = false;

                #region DetectFace
                try
                {
                    // The second argument can be set to true to see eyes position in the result
                    faces = await pFaceServiceClient.DetectAsync(_image);

                    // Unlike ExcecuteFacialRecognition, any number of faces from one upward is
                    // accepted, and all their ids go to identify. SeveralFacesDetected is cleared
                    // even when there are several.
                    if (faces == null || faces.Length < 1)
                    {
                        // No face detected on the picture taken.
                        FaceRecognitionModel.FaceDetected = false;
                        return;
                    }

                    faceIds = faces.Select(face => face.FaceId).ToArray();
                    FaceRecognitionModel.FaceDetected = true;
                    FaceRecognitionModel.SeveralFacesDetected = false;
                }
                catch (Exception)
                {
                    FaceRecognitionModel.FaceDetected = false;
                    return;
                }

                #endregion


                #region Identify Result
                try
                {
                    // Asks for at most one candidate per face, so each result names at most one
                    // person.
                    var results = await pFaceServiceClient.IdentifyAsync(PeopleGroup.PeopleGroupId, faceIds, maxNumOfCandidatesReturned: 1);
                    if (results == null || results.Length < 1)
                    {
                        FaceRecognitionModel.FaceIdentified = false;
                        return;
                    }


                    FaceRecognitionModel.LiveDetectionNames = string.Empty;
                    FaceRecognitionModel.LiveDetectionSuccess = false;

                    // Faces are handled one at a time. A failed lookup, or a result with no
                    // candidates, is skipped by the empty catch, so one bad face does not stop the
                    // others.
                    foreach (var result in results)
                    {
                        try
                        {
                            person = await pFaceServiceClient.GetPersonAsync(PeopleGroup.PeopleGroupId, result.Candidates[0].PersonId);

                            if (person != null)
                            {
                                FaceRecognitionModel.LiveDetectionSuccess = true;
                                // Each name is appended with a trailing " |": matches "Ann" and
                                // "Bo" give "Ann |Bo |".
                                FaceRecognitionModel.LiveDetectionNames = FaceRecognitionModel.LiveDetectionNames + person.Name + " |";
                            }
                        }
                        catch(Exception)
                        {}
                        finally
                        {
                            // Success holds only once at least one name has been added; until then
                            // each pass forces it back to false.
                            if (string.IsNullOrEmpty(FaceRecognitionModel.LiveDetectionNames))
                            {
                                FaceRecognitionModel.LiveDetectionSuccess = false;
                            }
                        }

                    }

                    // Reading the first result's top candidate throws when that face had none.
                    // Control then goes to the catch below, which leaves FaceIdentified false even
                    // when names were collected.
                    PersonId = results[0].Candidates[0].PersonId;

                    FaceRecognitionModel.FaceIdentified = true;
                    return;
                }
                catch (Exception)
                {
                    FaceRecognitionModel.FaceIdentified = false;
                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Cleared on every path past the busy check, including the early returns in the
                // inner blocks.
                IsBusy = false;
            }
        }

        public async Task<ResponseModel<FaceMatchModel>> ExecuteFacialAuthetication(Stream imageToMatch)
        {
            // Returns null, not an error response, when another detection is running, so callers
            // must handle null separately.
            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;
            Guid[] faceIdsToMatchAgainst = null;
            IdentifyResult[] resultsAgainstPersons = null;
            Guid PersonIdFound;
            Microsoft.ProjectOxford.Face.Contract.Person person = null;
            bool continueMatch = false;

            try
            {

                // Detect faces in person image just taken.
                // The second argument can be set to true to see eyes position in the result
                Microsoft.ProjectOxford.Face.Contract.Face[] faces = await pFaceServiceClient.DetectAsync(imageToMatch);
                // The picture must hold exactly one face before identification is attempted.
                if (faces == null || faces.Length < 1)
                {
                    //No faces detected
                    return new ResponseModel<FaceMatchModel>("No faces detected in picture taken.");
                }
                else if (faces.Length > 1)
                {
                    return new ResponseModel<FaceMatchModel>("More than 1 faces detected.");
                }

                Guid idToMatchAgainst = faces[0].FaceId;
                faceIdsToMatchAgainst = (from item in faces select item.FaceId).ToArray();


                // The service returns one result per face id sent; only the first result's first
                // candidate decides the match below.
                resultsAgainstPersons = await pFaceServiceClient.IdentifyAsync(PeopleGroup.PeopleGroupId, faceIdsToMatchAgainst, 10);
                if (resultsAgainstPersons == null || resultsAgainstPersons.Length < 1)
                {
                    FaceRecognitionModel.FaceIdentified = false;
                    return new ResponseModel<FaceMatchModel>("Identity not found.");
                }

                // An empty candidate list means the face matched nobody in the group; this is
                // reported as an error response.
                if (resultsAgainstPersons[0].Candidates == null || resultsAgainstPersons[0].Candidates.Length < 1)
                {
                    FaceRecognitionModel.FaceIdentified = false;
                    return new ResponseModel<FaceMatchModel>("Your face does not match the registered identity.");
                }

                PersonIdFound = resultsAgainstPersons[0].Candidates[0].PersonId;

                person = await pFaceServiceClient.GetPersonAsync(PeopleGroup.PeopleGroupId, PersonIdFound);

                if (person == null)
                {
                    FaceRecognitionModel.FaceRetrieved = false;
                    return new ResponseModel<FaceMatchModel>("Personal details not found for face.");
                }

                // Names are compared case-insensitively through ToLower: a person named "ABC"
                // matches an EOEmail of "abc". A mismatch still returns a successful response with
                // FaceIdenticalMatch false.
                if (person.Name.ToLower() != Shared.EOEmail.ToLower())
                {
                    continueMatch = false;
                }
                else
                {
                    continueMatch = true;
                }
                


                return new ResponseModel<FaceMatchModel>(new FaceMatchModel()
                {
                    FaceIdenticalMatch = continueMatch
                }, new Result() { Error = string.Empty, Success = true });

            }
            catch (Exception ex)
            {
                // Service and lookup errors are rethrown as a plain Exception with only the
                // message, not returned as an error response.
                throw new Exception(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }

        }


        public async Task<ResponseModel<FaceMatchModel>> ExecuteFaceMatch(Stream imageToMatchAgainst, Stream imageToMatch)
        {
            if (IsBusy)
            {
                return null;
            }
            IsBusy = true;

            try
            {

                // Detect faces in image main person image.
                // The second argument can be set to true to see eyes position in the result
                Microsoft.ProjectOxford.Face.Contract.Face[] faces = await pFaceServiceClient.DetectAsync(imageToMatchAgainst);

                // The reference image must hold exactly one face. It is checked before the second
                // image is sent, so a bad reference costs only one detection call.
                if (faces == null || faces.Length < 1)
                {
                    //No faces detected
                    return new ResponseModel<FaceMatchModel>("No faces detected in picture taken.");
                }
                else if (faces.Length > 1)
                {
                    return new ResponseModel<FaceMatchModel>("More than 1 faces detected.");
                }

                Guid id1 = faces[0].FaceId;
                // Detect faces in person image just taken.
                // The second argument can be set to true to see eyes position in the result
                Microsoft.ProjectOxford.Face.Contract.Face[] faces2 = await pFaceServiceClient.DetectAsync(imageToMatch);
                // The no-face message is the same for both images; only the several-faces message
                // tells which image failed.
                if (faces2 == null || faces2.Length < 1)
                {
                    //No faces detected
                    return new ResponseModel<FaceMatchModel>("No faces detected in picture taken.");
                }
                else if (faces2.Length > 1)
                {
                    return new ResponseModel<FaceMatchModel>("More than 1 faces detected in the picture taken.");
                }

                Guid id2 = faces2[0].FaceId;

                // Compares the two detected face ids directly. No person group is involved, so
                // this works for people who were never registered.
                VerifyResult verifyResult = await pFaceServiceClient.VerifyAsync(id1, id2);

                if (verifyResult == null)
                {
                    return new ResponseModel<FaceMatchModel>("Unable to match your face");
                }


                // IsIdentical is the service's verdict; a non-match still comes back as a
                // successful response with FaceIdenticalMatch false.
                return new ResponseModel<FaceMatchModel>(new FaceMatchModel()
                {
                    FaceIdenticalMatch = verifyResult.IsIdentical
                }, new Result() { Error = string.Empty, Success = true });

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }


        }
    }
}
