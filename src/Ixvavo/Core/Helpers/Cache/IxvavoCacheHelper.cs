/*
 * Keeps a file cache under the app's persistent data path. It holds downloaded place and
 * dive-profile JSON, media and 3D model files in nested id folders, and dive sessions recorded on
 * the device. checkingIntegrityCache must run first, since it fills the static root paths that
 * every other method joins with ids and folder names. Download code builds folders top-down
 * (place, underwater site, dive profile, itinerary POI, then 3D content or basemap) and then saves
 * files into them. A session is created with a keyed folder and a tagged dive_general_info.txt,
 * filled by the saveTarget...IntoDiveSession methods, closed by appending totals, and read back by
 * loadDiveSessionFromCache through getTagValueInFile.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvavo.Core.Helpers.Cache
{
    /// <summary>
    /// All members are static, so the path fields are shared by every caller. A second call to
    /// checkingIntegrityCache with another persistent path sends every later read and write to the
    /// new root.
    /// </summary>
    public class IxvavoCacheHelper : MonoBehaviour
    {
        // here are  memorized the absolute pathfolder for the cache
        public static string absolute_pathfolder_root = "";
        // json dir cache -> this folder contains the json related to the places & diveProfiles
        public static string absolute_pathfolder_jsonCache_jsonPlaces = "";
        /// <summary>
        /// Each absolute_pathfolder_ field starts empty and is assigned only in
        /// checkingIntegrityCache. Until then, the path builders below join onto an empty string,
        /// so with a '/' separator a session key "abc" would resolve to "/abc" instead of a folder
        /// inside the cache.
        /// </summary>
        public static string absolute_pathfolder_jsonCache_jsonDiveProfiles = "";
        // data cache places -> memorize the files that are about places, underwaterSites and itineary poi
        public static string absolute_pathfolder_dataCache_places = "";
        // dataCache for the 3Dmaps
        public static string absolute_pathfolder_dataCache_3DMaps = "";
        // data cache dive sessions -> memorize files about dive session 
        public static string absolute_pathfolder_dataCache_diveSessions = "";
        /*
         * This function check for ixvavo cache integrity
         */
        public static void checkingIntegrityCache(string unityPersistentDatapath, Action<string> onProgressStatus, Action<bool> onSuccess, Action<string> onError)
        {
            // Resolves the six cache folders under unityPersistentDatapath and creates any that
            // are missing, root first, because the others sit inside it. With persistent path P
            // and separator '/', the places JSON folder becomes P/ixvavo/json_cache/json_places.
            // The first folder that cannot be created ends the call with onError, and onSuccess
            // does not fire. Folders created before that point stay on disk.
            try
            {
                if (onProgressStatus != null)
                    onProgressStatus("checking cache integrity");
                // firstStartFlag is true only when this call had to create the ixvavo root itself.
                // On a fresh install the root is missing, gets created along with the subfolders,
                // and onSuccess(true) follows. On later starts the root exists, so
                // onSuccess(false) is sent even if some subfolder had to be recreated.
                bool firstStartFlag = false;
                // SET ABSOLUTE PATHFOLDERS
                char sep = FileSystemHelper.getDirectorySeparator();
                // The static paths are assigned before any directory check. If a creation fails
                // below, the fields already point at the new layout anyway.
                absolute_pathfolder_root = unityPersistentDatapath + sep + "ixvavo";
                absolute_pathfolder_jsonCache_jsonPlaces = absolute_pathfolder_root + sep + "json_cache" + sep + "json_places";
                absolute_pathfolder_jsonCache_jsonDiveProfiles = absolute_pathfolder_root + sep + "json_cache" + sep + "json_dive_profiles";
                absolute_pathfolder_dataCache_places = absolute_pathfolder_root + sep + "data_cache" + sep + "places";
                absolute_pathfolder_dataCache_3DMaps = absolute_pathfolder_root + sep + "data_cache" + sep + "3DMaps";
                absolute_pathfolder_dataCache_diveSessions = absolute_pathfolder_root + sep + "data_cache" + sep + "dive_sessions";
                // FileSystemHelper.createDirectory reports failure by returning false, and each
                // check here turns that into an onError message followed by an early return.
                if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_root) == false)
                {
                    if (FileSystemHelper.createDirectory(absolute_pathfolder_root) == false)
                    {
                        if (onError != null)
                            onError("cannot create ixvavo directory");
                        return;
                    }
                    else
                    {
                        firstStartFlag = true;
                    }
                }
                // The five subfolders follow the same check-then-create pattern. Their order only
                // decides which failure is reported first when several would fail.
                if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_jsonCache_jsonPlaces) == false)
                {
                    if (FileSystemHelper.createDirectory(absolute_pathfolder_jsonCache_jsonPlaces) == false)
                    {
                        if (onError != null)
                            onError("cannot create directory: " + absolute_pathfolder_jsonCache_jsonPlaces);
                        return;
                    }
                }
                if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_jsonCache_jsonDiveProfiles) == false)
                {
                    if (FileSystemHelper.createDirectory(absolute_pathfolder_jsonCache_jsonDiveProfiles) == false)
                    {
                        if (onError != null)
                            onError("cannot create directory: " + absolute_pathfolder_jsonCache_jsonDiveProfiles);
                        return;
                    }
                }
                if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_dataCache_places) == false)
                {
                    if (FileSystemHelper.createDirectory(absolute_pathfolder_dataCache_places) == false)
                    {
                        if (onError != null)
                            onError("cannot create directory: " + absolute_pathfolder_dataCache_places);
                        return;
                    }
                }
                if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_dataCache_3DMaps) == false)
                {
                    if (FileSystemHelper.createDirectory(absolute_pathfolder_dataCache_3DMaps) == false)
                    {
                        if (onError != null)
                            onError("cannot create directory: " + absolute_pathfolder_dataCache_3DMaps);
                        return;
                    }
                }
                if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_dataCache_diveSessions) == false)
                {
                    if (FileSystemHelper.createDirectory(absolute_pathfolder_dataCache_diveSessions) == false)
                    {
                        if (onError != null)
                            onError("cannot create directory: " + absolute_pathfolder_dataCache_diveSessions);
                        return;
                    }
                }
                // Reached only when every folder already existed or was created in this call.
                if (onSuccess != null)
                    onSuccess(firstStartFlag);
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "INTEGRITY CACHE CHECK FAILED: " + e, DebugLogHelper.LOG_TYPE.ERROR);
            }
        }
        /*
         * Function that simply load from local cache the places list cached
         */
        public static List<Models.Place> loadPlacesFromCache()
        {
            // The list is created before the try, so both the missing-file branch and the catch
            // hand back a list rather than null.
            List<Models.Place> places = new List<Models.Place>();
            try
            {
                // Reads places.json from the json_places folder, which savePlaceJsonIntoLocalCache
                // writes. A null result is treated as a missing or unreadable file and yields the
                // empty list.
                string jsonPlaces_string = FileSystemHelper.readFile(absolute_pathfolder_jsonCache_jsonPlaces, "places", "json");
                if (jsonPlaces_string == null)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot load places json from cache", DebugLogHelper.LOG_TYPE.ERROR);
                    return places;
                }
                // The cached document must be an object whose entries sit under a root "data"
                // array. A document without that array ends in the catch below.
                JObject jObject = JObject.Parse(jsonPlaces_string);
                var dataElements = jObject["data"].Value<JArray>();
                foreach (JObject dataItem in dataElements)
                {
                    // Each array element is turned back into text and deserialized into a Place on
                    // its own, so one element's shape does not affect how the others are read.
                    Place place = JsonConvert.DeserializeObject<Place>(dataItem.ToString());
                    places.Add(place);
                }
                return places;
            }
            catch (Exception e)
            {
                // On any exception the list is returned with whatever Place objects were added
                // before the failure. Callers may therefore receive a partial list, and they
                // cannot tell it from a complete one.
                DebugLogHelper.printLog("IXVAVO", "Cannot load places json from cache, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return places;
            }
        }
        /*
        * Function that simply load from local cache the dive profile cached
        */
        public static DiveProfile loadDiveProfileFromCache(int idDiveProfile, int idPlace, int idUwSite)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // Loads one cached profile and then rewrites its resource paths so they point into the
            // cache, letting callers open local files. Only idDiveProfile selects the JSON file.
            // idPlace and idUwSite serve only to rebuild the itinerary POI folder paths, so they
            // must match the ids used when those folders were created.
            DiveProfile diveProfile = new DiveProfile();
            try
            {
                // The file name is the profile id, the same name saveDiveProfileJsonIntoLocalCache
                // uses. For example, profile 42 is read as 42.json from the json_dive_profiles
                // folder.
                string jsonDiveProfile_string = FileSystemHelper.readFile(absolute_pathfolder_jsonCache_jsonDiveProfiles, idDiveProfile.ToString(), "json");
                if (jsonDiveProfile_string == null)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot load Dive Profile json from cache", DebugLogHelper.LOG_TYPE.ERROR);
                    // Unlike loadPlacesFromCache, a missing file gives null rather than an empty
                    // object, so callers must test for null.
                    return null;
                }
                JObject jObject = JObject.Parse(jsonDiveProfile_string);
                // Only the object under the root "data" key is the profile. The outer wrapper is
                // dropped before deserialization.
                jObject = jObject["data"].Value<JObject>();
                diveProfile = JsonConvert.DeserializeObject<DiveProfile>(jObject.ToString());
                // Each entry of contents3D is looked up in the shared 3DMaps cache by its own id,
                // under the subfolders image, transformations and 3DModel. This is the layout
                // created by createPathFolders_Basemap.
                foreach (Content3D c3D in diveProfile.contents3D)
                {
                    // The folder depends on c3D.id alone, so profiles that reference the same
                    // content id share one cached folder.
                    string absolutePathfolderContent3D = absolute_pathfolder_dataCache_3DMaps + sep + c3D.id;
                    // imposto il backup della immagine del c3D
                    if (c3D.image != null)
                    {
                        // Only the folder is set for this image. Its name and extension are not
                        // derived here, unlike the itinerary POI image further down.
                        c3D.image.absolute_cache_resource_pathfolder = absolutePathfolderContent3D + sep + "image";
                    }
                    // imposto il backup delle transformations
                    if (c3D.transformations != null)
                    {
                        // The transformations object from the profile JSON is replaced by one
                        // deserialized from transformations.json in this cache folder. backupPath
                        // keeps the folder because the assignment overwrites the object on which
                        // the path was stored. If that file is absent, readFile gives null,
                        // JsonConvert rejects it, and the whole load returns null through the
                        // catch.
                        c3D.transformations.absolute_cache_resource_pathfolder = absolutePathfolderContent3D + sep + "transformations";
                        string backupPath = c3D.transformations.absolute_cache_resource_pathfolder;
                        c3D.transformations = JsonConvert.DeserializeObject<Transformations>(FileSystemHelper.readFile(backupPath, "transformations", "json"));
                    }
                    // imposto il backup del file del modello 3d
                    c3D.absolute_cache_resource_pathfolder = absolutePathfolderContent3D + sep + "3DModel";
                    // getFilesGroupByExtension groups the 3DModel folder's files by extension. The
                    // code appends the extension itself, so each listed entry is used as a bare
                    // name, and only the first file of a group is taken. With reef.obj in the
                    // folder, obj_filename becomes "reef.obj". If the result is null or has
                    // neither key, obj_filename is left unchanged.
                    Dictionary<string, List<string>> filesFounded = FileSystemHelper.getFilesGroupByExtension(c3D.absolute_cache_resource_pathfolder);
                    if (filesFounded != null)
                    {
                        if (filesFounded.ContainsKey("obj"))
                            c3D.obj_filename = filesFounded["obj"][0] + ".obj";
                        // The upper-case key is checked second. When both an "obj" and an "OBJ"
                        // group exist, the upper-case file wins.
                        if (filesFounded.ContainsKey("OBJ"))
                            c3D.obj_filename = filesFounded["OBJ"][0] + ".OBJ";
                    }
                }
                // Itinerary pois MECCANISM TO SET THE ABSOLUTE PATHFOLDERS
                foreach (ItineraryPOI itineraryPoi in diveProfile.itinerary_pois)
                {
                    // This path must match the tree built by createPathFolders_Place,
                    // createUnderwaterSite, createPathFoldersDiveProfile and
                    // createPathFolders_ItinerayPOI. For place 1, site 2, profile 3 and POI 4 it
                    // ends in places/1/underwater_sites/2/dive_profiles/3/itinerary_pois/4.
                    string basePathfolderItineraryPOI = absolute_pathfolder_dataCache_places +
                        sep + idPlace +
                        sep + "underwater_sites" +
                        sep + idUwSite +
                        sep + "dive_profiles" +
                        sep + idDiveProfile +
                        sep + "itinerary_pois" +
                        sep + itineraryPoi.id;
                    //**********************************IMPOSTAZIONE FORZATADEI PERCORSI (BACKUP) 
                    if (itineraryPoi.image != null)
                    {
                        // The cached image is looked up under the name and extension taken from
                        // its web path. It must therefore have been saved by
                        // saveImageOfItineraryPoi under that same name. Index 0 of the helper's
                        // result is the name and index 1 the extension.
                        itineraryPoi.image.absolute_cache_resource_pathfolder = basePathfolderItineraryPOI + sep + "image";
                        itineraryPoi.image.name = FileSystemHelper.getFileNameAndFileExtension(itineraryPoi.image.web_resource_path, true)[0];
                        itineraryPoi.image.extension = FileSystemHelper.getFileNameAndFileExtension(itineraryPoi.image.web_resource_path, true)[1];
                        DebugLogHelper.printLog("IXVAVO", "CACHE PATH OF IMAGE PHOTO: " + itineraryPoi.image.absolute_cache_resource_pathfolder, DebugLogHelper.LOG_TYPE.DONE);
                        DebugLogHelper.printLog("IXVAVO", "Image of ItineraryPoi ---> : " + itineraryPoi.image.name + " " + itineraryPoi.image.extension, DebugLogHelper.LOG_TYPE.DONE);
                    }
                    // A seconda del tipo di POI imposto il path dei POI di tipo "3d" e "Recreative" disponibili in cache
                    // CASO IN CUI IL POI SIA DI TIPO 3D
                    if (itineraryPoi.content_3D != null)
                    {
                        // POI 3D content is cached per POI rather than in the shared 3DMaps
                        // folder. It sits at content3D/{content id}/3DModel under the POI folder,
                        // as made by createPathFolders_Content3DArtefact and filled by
                        // saveContent3DFileOfArtefact. The obj selection follows the same rule as
                        // the contents3D loop above.
                        string absolutePathfolderContent3D = basePathfolderItineraryPOI + sep + "content3D" + sep + itineraryPoi.content_3D.id + sep + "3DModel";
                        itineraryPoi.content_3D.absolute_cache_resource_pathfolder = absolutePathfolderContent3D;
                        Dictionary<string, List<string>> filesFounded = FileSystemHelper.getFilesGroupByExtension(absolutePathfolderContent3D);
                        if (filesFounded != null)
                        {
                            if (filesFounded.ContainsKey("obj"))
                                itineraryPoi.content_3D.obj_filename = filesFounded["obj"][0] + ".obj";
                            if (filesFounded.ContainsKey("OBJ"))
                                itineraryPoi.content_3D.obj_filename = filesFounded["OBJ"][0] + ".OBJ";
                        }
                    }
                    // CASO IN CUI IL POI SIA DI TIPO RECREATIVE
                    if (itineraryPoi.photo != null)
                    {
                        // This is the folder that saveTargetPhotoIntoItinerayPOI writes to. As
                        // with the image, the expected file name and extension come from
                        // web_resource_path.
                        itineraryPoi.photo.absolute_cache_resource_pathfolder = basePathfolderItineraryPOI + sep + "photo";
                        itineraryPoi.photo.filename = FileSystemHelper.getFileNameAndFileExtension(itineraryPoi.photo.web_resource_path, true)[0];
                        itineraryPoi.photo.fileExtension = FileSystemHelper.getFileNameAndFileExtension(itineraryPoi.photo.web_resource_path, true)[1];
                        DebugLogHelper.printLog("IXVAVO", "CACHE PATH OF TARGET PHOTO: " + itineraryPoi.photo.absolute_cache_resource_pathfolder, DebugLogHelper.LOG_TYPE.DONE);
                        DebugLogHelper.printLog("IXVAVO", "TARGET PHOTO ---> : " + itineraryPoi.photo.filename + " " + itineraryPoi.photo.fileExtension, DebugLogHelper.LOG_TYPE.DONE);
                    }
                    if (itineraryPoi.sketch_note != null)
                    {
                        // The sketch note follows the same rule, with its folder filled by
                        // saveTargetSketchNoteIntoItinerayPOI. The four branches are independent,
                        // so a POI carrying several of image, content_3D, photo and sketch_note
                        // gets every one of those paths set.
                        itineraryPoi.sketch_note.absolute_cache_resource_pathfolder = basePathfolderItineraryPOI + sep + "sketch_note";
                        itineraryPoi.sketch_note.filename = FileSystemHelper.getFileNameAndFileExtension(itineraryPoi.sketch_note.web_resource_path, true)[0];
                        itineraryPoi.sketch_note.fileExtension = FileSystemHelper.getFileNameAndFileExtension(itineraryPoi.sketch_note.web_resource_path, true)[1];
                        DebugLogHelper.printLog("IXVAVO", "CACHE PATH OF TARGET PHOTO: " + itineraryPoi.sketch_note.absolute_cache_resource_pathfolder, DebugLogHelper.LOG_TYPE.DONE);
                    }
                }
                return diveProfile;
            }
            catch (Exception e)
            {
                // Any exception (malformed JSON, a missing "data" key, or a failed transformations
                // read) discards the partly patched profile, and the method returns null.
                DebugLogHelper.printLog("IXVAVO", "Cannot load Dive Profile json from cache, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return null;
            }
        }
        /*
         * Function that allow to load dive session saved inside of the cache, in poch words only dive session cached
         */
        public static DiveSession loadDiveSessionFromCache(string divesession_keystring, Action onStart, Action<string> onProgressStatus, Action onSuccess, Action<string> onError)
        {
            // Rebuilds a DiveSession from the folder named by divesession_keystring. onStart fires
            // before any file access, so a caller can show progress even when the load then fails.
            if (onStart != null)
                onStart();
            char sep = FileSystemHelper.getDirectorySeparator();
            DiveSession diveSession = new DiveSession();
            // first of all to build the divesession we need to load general divesession info, that are contained inside of the general dive session file info
            try
            {
                // Every general tag below is read from dive_general_info.txt in this folder.
                // getTagValueInFile returns null for a missing tag, and the matching Parse call
                // then throws.
                diveSession.absolute_basepath = absolute_pathfolder_dataCache_diveSessions + sep + divesession_keystring;
                // detecting cloud id
                string cloud_id = IxvavoCacheHelper.getTagValueInFile("[cloud_id]", diveSession.absolute_basepath, "dive_general_info", "txt");
                // cloud_id is parsed in its own try because createDiveSessionInstance does not
                // write that tag. When it is absent, the failure is logged at INFO level and
                // cloud_id keeps the value DiveSession starts with.
                try
                {
                    diveSession.cloud_id = int.Parse(cloud_id);
                }
                catch (Exception) { DebugLogHelper.printLog("IXVAVO", "Dive session has not the cloud id", DebugLogHelper.LOG_TYPE.INFO); }
                try
                {
                    // detecting data divesession general info
                    string creation_date = IxvavoCacheHelper.getTagValueInFile("[creation_date]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    // Each tag is fetched by its own call, and each call reads the whole file
                    // again. Adding a field costs one more read but does not change the others.
                    string id_device = IxvavoCacheHelper.getTagValueInFile("[id_device]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    string id_dive_profile = IxvavoCacheHelper.getTagValueInFile("[id_dive_profile]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    string user_email = IxvavoCacheHelper.getTagValueInFile("[user_email]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    string project = IxvavoCacheHelper.getTagValueInFile("[project]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    string type = IxvavoCacheHelper.getTagValueInFile("[type]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    string keystring = IxvavoCacheHelper.getTagValueInFile("[keystring]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    // dive_duration is written only by closeDiveSessionInstance. For a session
                    // that was never closed, int.Parse throws; it is parsed last, so every other
                    // field is already set.
                    string dive_duration = IxvavoCacheHelper.getTagValueInFile("[dive_duration]", diveSession.absolute_basepath, "dive_general_info", "txt");
                    // creation_date was written by DateTime.Now.ToString() in the current culture,
                    // and DateTime.Parse reads it back with the current culture. Writing and
                    // reading must therefore run under the same culture settings.
                    diveSession.dive_date = DateTime.Parse(creation_date);
                    diveSession.cloud_id_dive_profile = int.Parse(id_dive_profile);
                    diveSession.email_user = user_email;
                    diveSession.cloud_project = project;
                    diveSession.type = type;
                    diveSession.keystring_name = keystring;
                    diveSession.device = new Device();
                    diveSession.device.hardware_signature = id_device;
                    diveSession.duration = int.Parse(dive_duration);
                }
                catch (Exception e)
                {
                    DebugLogHelper.printLog("IXVAVO", "UNABLE TO LOAD DIVE GENERAL INFO FILE IN PATH: " + diveSession.absolute_basepath + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                    if (onError != null)
                        onError("ERROR DURING DIVE GENERAL INFO FILE READING FOR DIVESESSION: " + diveSession.absolute_basepath + " WHAT: " + e);
                }
                // check if the divesession supporta photos
                List<string> folders_nameByPhotoType = new List<string>(); // serve per il listaggio delle cartelle in maniera indifferente rispetto al tipo
                // Photo folders of both types are gathered into one list of absolute paths, so
                // that a single loop can read them. The photo's type comes from its info.txt, not
                // from the folder it sits in.
                List<string> folders_recreative = new List<string>();
                List<string> folders_reconstruction = new List<string>();
                // getDirectoriesNameInFolder yields folder names only, each being the photoID
                // chosen by saveTargetPhotoIntoDiveSession. The absolute path is rebuilt in the
                // loops below.
                folders_recreative = FileSystemHelper.getDirectoriesNameInFolder(diveSession.absolute_basepath + sep + "photos" + sep + "recreative");
                folders_reconstruction = FileSystemHelper.getDirectoriesNameInFolder(diveSession.absolute_basepath + sep + "photos" + sep + "reconstruction");
                foreach (string photoFolder in folders_recreative)
                {
                    string abspath = absolute_pathfolder_dataCache_diveSessions + sep + divesession_keystring + sep + "photos" + sep + "recreative" + sep + photoFolder;
                    folders_nameByPhotoType.Add(abspath);
                }
                // Recreative folders are added before reconstruction ones, so diveSession.photos
                // lists every recreative photo first.
                foreach (string photoFolder in folders_reconstruction)
                {
                    string abspath = absolute_pathfolder_dataCache_diveSessions + sep + divesession_keystring + sep + "photos" + sep + "reconstruction" + sep + photoFolder;
                    folders_nameByPhotoType.Add(abspath);
                }
                // now we have all folders_nameByType that cointains all abs pathfolders for all photos inside of the divesession directory
                foreach (string absphotopathfolder in folders_nameByPhotoType)
                {
                    // Each photo folder holds an info.txt of tag:value lines written by
                    // saveTargetPhotoIntoDiveSession. The tag names asked for here must match the
                    // ones written there.
                    try
                    {
                        Photo photo = new Photo();
                        photo.absolute_cache_resource_pathfolder = absphotopathfolder;
                        string types = getTagValueInFile("[type]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string image_filename = getTagValueInFile("[file_name]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string filextension = getTagValueInFile("[file_extension]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string width = getTagValueInFile("[width]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string height = getTagValueInFile("[height]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string latitude = getTagValueInFile("[latitude]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string longitude = getTagValueInFile("[longitude]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string altitude = getTagValueInFile("[altitude]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string sensors = getTagValueInFile("[sensors]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        string timestamp = getTagValueInFile("[timestamp]", photo.absolute_cache_resource_pathfolder, "info", "txt");
                        photo.type = types;
                        photo.filename = image_filename;
                        photo.fileExtension = filextension;
                        // width and height must be integers and the coordinates doubles. A missing
                        // or non-numeric value throws and is handled by the catch below.
                        photo.width = int.Parse(width);
                        photo.height = int.Parse(height);
                        photo.gps_coordinate.latitude = double.Parse(latitude);
                        photo.gps_coordinate.longitude = double.Parse(longitude);
                        photo.gps_coordinate.altitude = double.Parse(altitude);
                        photo.sensors_values = sensors;
                        photo.timestamp = DateTime.Parse(timestamp);
                        diveSession.photos.Add(photo);
                    }
                    catch (Exception e)
                    {
                        DebugLogHelper.printLog("IXVAVO", "UNABLE TO LOAD PHOTO IN PATH: " + absphotopathfolder + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                        if (onError != null)
                            onError("UNABLE TO LOAD PHOTO IN PATH: " + absphotopathfolder + " WHAT: " + e);
                        // One unreadable photo abandons the whole session. onError receives the
                        // path, the method returns null, and onSuccess does not fire.
                        return null;
                    }
                }
                //now we have dive.session.photos
                // now we load sketch notes
                // check if the divesession supports sketch notes
                List<string> folders_sketchnotes = FileSystemHelper.getDirectoriesNameInFolder(diveSession.absolute_basepath + sep + "sketch_notes");
                // Sketch notes are read the same way, one folder per note id under sketch_notes,
                // each with an info.txt written by saveTargetSketchNoteIntoDiveSession.
                foreach (string sketchNoteFolder in folders_sketchnotes)
                {
                    try
                    {
                        SketchNote sketchNote = new SketchNote();
                        // The full path is composed from the shared root and the session key,
                        // since the loop variable holds only the folder name.
                        sketchNote.absolute_cache_resource_pathfolder = absolute_pathfolder_dataCache_diveSessions + sep + divesession_keystring + sep + "sketch_notes" + sep + sketchNoteFolder;
                        string image_filename = getTagValueInFile("[file_name]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string filextension = getTagValueInFile("[file_extension]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string sensors = getTagValueInFile("[sensors]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string width = getTagValueInFile("[width]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string height = getTagValueInFile("[height]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string latitude = getTagValueInFile("[latitude]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string longitude = getTagValueInFile("[longitude]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string altitude = getTagValueInFile("[altitude]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string timestamp = getTagValueInFile("[timestamp]", sketchNote.absolute_cache_resource_pathfolder, "info", "txt");
                        sketchNote.filename = image_filename;
                        sketchNote.fileExtension = filextension;
                        sketchNote.sensors_values = sensors;
                        sketchNote.width = int.Parse(width);
                        sketchNote.height = int.Parse(height);
                        sketchNote.gps_coordinate.latitude = double.Parse(latitude);
                        sketchNote.gps_coordinate.longitude = double.Parse(longitude);
                        sketchNote.gps_coordinate.altitude = double.Parse(altitude);
                        // The sketch note timestamp was written by ToLocalTime() in the current
                        // culture's default format, so parsing it depends on that culture being
                        // unchanged.
                        sketchNote.timestamp = DateTime.Parse(timestamp);
                        diveSession.sketchNotes.Add(sketchNote);
                    }
                    catch (Exception e)
                    {
                        DebugLogHelper.printLog("IXVAVO", "UNABLE TO LOAD SKETCH IN PATH: " + sketchNoteFolder + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                        if (onError != null)
                            onError("UNABLE TO LOAD SKETCH IN PATH: " + sketchNoteFolder + " WHAT: " + e);
                        // As with photos, one bad sketch note makes the load return null. The log
                        // and the callback message name only the folder, not its full path.
                        return null;
                    }
                }
                //now we have dive.session
                // now we have to load textual notes
                List<string> folders_textualNotes = FileSystemHelper.getDirectoriesNameInFolder(diveSession.absolute_basepath + sep + "textual_notes");
                foreach (string textualNoteFolder in folders_textualNotes)
                {
                    try
                    {
                        TextualNote textualNote = new TextualNote();
                        // The loop variable holds only the folder name. The full path is composed here.
                        textualNote.absolute_cache_resource_pathfolder = absolute_pathfolder_dataCache_diveSessions + sep + divesession_keystring + sep + "textual_notes" + sep + textualNoteFolder;
                        // The [comment] value is everything after the first colon of its line,
                        // because getTagValueInFile joins later colons back. A comment containing
                        // colons therefore comes back whole.
                        string comment = getTagValueInFile("[comment]", textualNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string latitude = getTagValueInFile("[latitude]", textualNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string longitude = getTagValueInFile("[longitude]", textualNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string altitude = getTagValueInFile("[altitude]", textualNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string sensors = getTagValueInFile("[sensors]", textualNote.absolute_cache_resource_pathfolder, "info", "txt");
                        string timestamp = getTagValueInFile("[timestamp]", textualNote.absolute_cache_resource_pathfolder, "info", "txt");
                        // Reverses the escaping done by saveTargetTextualNoteIntoDiveSession in
                        // one left-to-right pass. A backslash followed by n, r or another
                        // backslash becomes a line feed, a carriage return or a single backslash.
                        // Text that was the two characters \ and n was stored as \\n. The first
                        // match consumes \\ and yields \, and the n is left alone, so the original
                        // text returns. A null comment from a missing tag makes Regex.Replace
                        // throw into the catch.
                        textualNote.comment = System.Text.RegularExpressions.Regex.Replace(comment, @"\\([\\nr])", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : "\\");
                        textualNote.gps_coordinate.latitude = double.Parse(latitude);
                        textualNote.gps_coordinate.longitude = double.Parse(longitude);
                        textualNote.gps_coordinate.altitude = double.Parse(altitude);
                        textualNote.sensors_values = sensors;
                        textualNote.timestamp = DateTime.Parse(timestamp);
                        diveSession.textualNotes.Add(textualNote);
                    }
                    catch (Exception e)
                    {
                        DebugLogHelper.printLog("IXVAVO", "UNABLE TO LOAD TEXTUAL NOTE IN PATH: " + textualNoteFolder + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                        if (onError != null)
                            onError("UNABLE TO LOAD TEXTUAL NOTE IN PATH: " + textualNoteFolder + " WHAT: " + e);
                        // One bad textual note also ends the load with null and an onError
                        // message.
                        return null;
                    }
                }
                //now we have dive.session
                // now we have to load the log
                try
                {
                    Log log = null;
                    // The log is optional. A Log object is created only when log/log.txt exists
                    // inside the session folder, and otherwise diveSession.log is null.
                    // createDiveSessionInstance makes the log folder but not the file.
                    if (FileSystemHelper.isFileExist(diveSession.absolute_basepath + sep + "log", "log", "txt") == true)
                    {
                        log = new Log();
                        log.file_name = "log";
                        log.file_extension = "txt";
                    }
                    diveSession.log = log;
                }
                catch (Exception e)
                {
                    DebugLogHelper.printLog("IXVAVO", "UNABLE TO LOAD LOG IN PATH: " + diveSession.absolute_basepath + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                    if (onError != null)
                        onError("UNABLE TO LOAD LOG IN PATH: " + diveSession.absolute_basepath + " WHAT: " + e);
                    return null;
                }
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "UNABLE TO LOAD DIVE SESSION IN PATH: " + diveSession.absolute_basepath + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                if (onError != null)
                    onError("UNABLE TO LOAD DIVE SESSION: " + diveSession.absolute_basepath + " WHAT: " + e);
                return null;
            }
            // onSuccess fires only when none of the null-returning paths was taken. It receives no
            // argument, so the session reaches the caller only through the return value.
            if (onSuccess != null)
                onSuccess();
            return diveSession;
        }
        /*
         * Function that allowes the saving of place json into local cache, here the file placescache is overwrited
         */
        public static bool savePlaceJsonIntoLocalCache(string json_data)
        {
            // The text is stored as given, without parsing. A malformed response is only noticed
            // later, by loadPlacesFromCache or searchIDPlaceFromDiveProfile, both of which expect
            // a root "data" array.
            try
            {
                if (FileSystemHelper.saveFile(json_data, absolute_pathfolder_jsonCache_jsonPlaces, "places", "json") == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save place json into cache", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                DebugLogHelper.printLog("IXVAVO", "JSON Place saved into cache", DebugLogHelper.LOG_TYPE.DONE);
                return true;
            }
            catch(Exception)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save place json into cache", DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save json diveprofile in local cache, but first there is the need to be shure that the directory exist
         */
        public static bool saveDiveProfileJsonIntoLocalCache(int idDiveProfile, string json_data)
        {
            try
            {
                // The file is named after the profile id, the same name loadDiveProfileFromCache
                // reads. Profile 42 therefore goes to 42.json in json_dive_profiles.
                if (FileSystemHelper.saveFile(json_data, absolute_pathfolder_jsonCache_jsonDiveProfiles, idDiveProfile.ToString(), "json") == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save dive profile json into cache", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                DebugLogHelper.printLog("IXVAVO", "JSON Dive Profile saved into cache", DebugLogHelper.LOG_TYPE.DONE);
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save dive profile json into cache, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * Function that allow to create a new dive session instance
         */
        public static void createDiveSessionInstance(string _userEmail, Device _device, Place _place, UnderwaterSite _uwSite, DiveProfile _dp, string type, Action<string> _onProgressStatus, Action<DiveSession> _onSuccess, Action<string> _onError)
        {
            // Creates the on-disk skeleton of a new session and hands the in-memory DiveSession to
            // _onSuccess. The method returns nothing, so callers receive the session only through
            // that callback.
            DiveSession diveSession = null;
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                if (_onProgressStatus != null)
                    _onProgressStatus("creating dive session");
                // The 16-character random key is both the folder name and keystring_name.
                // deleteDiveSession, the saveTarget...IntoDiveSession methods and
                // loadDiveSessionFromCache use it to find this folder again.
                string keystring = StringHelper.generateRandomString(16);
                string pathFolderDiveSession = absolute_pathfolder_dataCache_diveSessions + sep + keystring;
                // Folders are created one at a time, and the first failure stops with _onError.
                // Folders made before it stay on disk.
                if (FileSystemHelper.createDirectory(pathFolderDiveSession) == false)
                {
                    if (_onError != null)
                        _onError("cannot create directory: " + pathFolderDiveSession);
                    return;
                }
                // path folder log
                if (FileSystemHelper.createDirectory(pathFolderDiveSession + sep + "log") == false)
                {
                    if (_onError != null)
                        _onError("cannot create folder log in: " + pathFolderDiveSession);
                    return;
                }
                // path folder photos
                if (FileSystemHelper.createDirectory(pathFolderDiveSession + sep + "photos") == false)
                {
                    if (_onError != null)
                        _onError("cannot create folder photos in: " + pathFolderDiveSession);
                    return;
                }
                // photos gets the two type subfolders that saveTargetPhotoIntoDiveSession chooses
                // between and loadDiveSessionFromCache scans.
                if (FileSystemHelper.createDirectory(pathFolderDiveSession + sep + "photos" + sep + "reconstruction") == false)
                {
                    if (_onError != null)
                        _onError("cannot create folder reconstruction  in: " + pathFolderDiveSession);
                    return;
                }
                if (FileSystemHelper.createDirectory(pathFolderDiveSession + sep + "photos" + sep + "recreative") == false)
                {
                    if (_onError != null)
                        _onError("cannot create folder recreative in: " + pathFolderDiveSession);
                    return;
                }
                // path folder sketch notes
                if (FileSystemHelper.createDirectory(pathFolderDiveSession + sep + "sketch_notes") == false)
                {
                    if (_onError != null)
                        _onError("cannot create folder sketch_notes in: " + pathFolderDiveSession);
                    return;
                }
                // path folder textual notes
                if (FileSystemHelper.createDirectory(pathFolderDiveSession + sep + "textual_notes") == false)
                {
                    if (_onError != null)
                        _onError("cannot create folder textual_notes in: " + pathFolderDiveSession);
                    return;
                }
                // An empty dive_general_info.txt is created first and the tags are appended to it.
                // closeDiveSessionInstance later appends more lines to the same file.
                if (FileSystemHelper.saveFile("", pathFolderDiveSession, "dive_general_info", "txt") == false)
                {
                    if (_onError != null)
                        _onError("cannot create dive_general_info file in : " + pathFolderDiveSession);
                    return;
                }
                // SAVE DIVE_GENERAL_INFO INSIDE IT
                string dive_general_info_text = "";
                // Each line has the form "[tag]:value", which getTagValueInFile parses, so a value
                // must not contain a line break. The tag names must stay in step with those
                // loadDiveSessionFromCache asks for.
                dive_general_info_text += "[keystring]:" + keystring + "\n";
                // creation_date is the current-culture text of DateTime.Now and is read back with
                // DateTime.Parse.
                dive_general_info_text += "[creation_date]:" + (DateTime.Now).ToString() + "\n";
                dive_general_info_text += "[user_email]:" + _userEmail + "\n";
                dive_general_info_text += "[id_device]:" + _device.hardware_signature + "\n";
                dive_general_info_text += "[id_place]:" + _place.id + "\n";
                dive_general_info_text += "[id_uwsite]:" + _uwSite.id + "\n";
                dive_general_info_text += "[id_dive_profile]:" + _dp.id + "\n";
                dive_general_info_text += "[project]:" + _dp.project + "\n";
                dive_general_info_text += "[type]:" + type + "\n";
                // If this append fails, the folder tree and the empty info file stay on disk, and
                // only _onError is called.
                if (FileSystemHelper.appendTextToFile(dive_general_info_text, pathFolderDiveSession, "dive_general_info", "txt") == false)
                {
                    if (_onError != null)
                        _onError("cannot write dive_general_info informations in: " + pathFolderDiveSession);
                    return;
                }
                // create live instance of dive session
                diveSession = new DiveSession();
                // The live object is built from the arguments, not from the file. Its dive_date
                // comes from a second DateTime.Now call, so it can differ slightly from the
                // written creation_date.
                diveSession.dive_date = DateTime.Now;
                diveSession.duration = 0; // infatti la durata aumenta solo quando si chiude la dive session (0 vuol dire in esecuzione)
                diveSession.device = _device;
                diveSession.email_user = _userEmail;
                diveSession.cloud_id_dive_profile = _dp.id;
                diveSession.cloud_project = _dp.project;
                diveSession.absolute_basepath = pathFolderDiveSession;
                diveSession.keystring_name = keystring;
                // _onSuccess is the last step, reached only after every folder and the general
                // info file were written.
                if (_onSuccess != null)
                    _onSuccess(diveSession);
            }
            catch (Exception e)
            {
                if (_onError != null)
                    _onError("");
                DebugLogHelper.printLog("IXVAVO", "UNABLE TO CREATE DIVE SESSION  WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
            }
        }
        /*
         * This function allow to delete a divesession
         */
        public static bool deleteDiveSession(string divesession_keystring)
        {
            string pathFolderDiveSession = "";
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Removes the whole session folder, including photos, notes, log and general info.
                // A true result means only that no exception was thrown, because the outcome of
                // deleteDirectory is not inspected.
                pathFolderDiveSession = absolute_pathfolder_dataCache_diveSessions + sep + divesession_keystring;
                FileSystemHelper.deleteDirectory(pathFolderDiveSession);
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("[IXVAVO]", "Cannot delete directory: " + pathFolderDiveSession + " WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to create all the path folder structure for good positioning of the data of Place
         */
        public static bool createPathFolders_Place(Place place)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            try
            {
                // Creates the place folder places/{id} with images and underwater_sites below it.
                // createUnderwaterSite and saveThumbnailImageOfPlace rely on these subfolders.
                string base_path_place_id_folder = absolute_pathfolder_dataCache_places + sep + place.id;
                if (FileSystemHelper.createDirectory(base_path_place_id_folder) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE PLACE FOLDER ID", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_place_images_folder = base_path_place_id_folder + sep + "images";
                if (FileSystemHelper.createDirectory(path_place_images_folder) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE IMAGES FOLDER FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_place_uwsite_folder = base_path_place_id_folder + sep + "underwater_sites";
                if (FileSystemHelper.createDirectory(path_place_uwsite_folder) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE IMAGES FOLDER FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE PLACE FOLDER STRUCTURE, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save the thumbnailimage of a specific place referring to the id_place
         * expecting the folders structure correctly prepared
         */
        public static bool saveThumbnailImageOfPlace(int id_place, string filename, string file_extension, byte[] bytes)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // This save does not create folders. It returns false unless createPathFolders_Place
            // has already made the images folder for this place id.
            string absolute_pathfolder_placeinstance = absolute_pathfolder_dataCache_places + sep + id_place + sep + "images";
            if (FileSystemHelper.isDirectoryExist(absolute_pathfolder_placeinstance) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save place image, Directory note exist: " + absolute_pathfolder_placeinstance, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            else
            {
                if (FileSystemHelper.saveFile(bytes, absolute_pathfolder_placeinstance, filename, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save place image in: " + absolute_pathfolder_placeinstance, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                else
                {
                    DebugLogHelper.printLog("IXVAVO", "Place image saved! ", DebugLogHelper.LOG_TYPE.DONE);
                    return true;
                }
            }
        }
        /*
         * This function allow to save the a new UwSite into a place
         */
        public static bool createUnderwaterSite(UnderwaterSite uwSite, int id_place)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            try
            {
                // Builds places/{id_place}/underwater_sites/{site id} with images and
                // dive_profiles inside it. createPathFoldersDiveProfile refuses to run unless that
                // dive_profiles folder exists.
                string pathFolderbaseUnderWaterSite = absolute_pathfolder_dataCache_places + sep + id_place + sep + "underwater_sites" + sep + uwSite.id;
                if (FileSystemHelper.createDirectory(pathFolderbaseUnderWaterSite) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE UNDERWATER SITE FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string pathFolderImagesUnderWaterSite = pathFolderbaseUnderWaterSite + sep + "images";
                if (FileSystemHelper.createDirectory(pathFolderImagesUnderWaterSite) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE IMAGE FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string pathFolderDivingProfilesUnderWaterSite = pathFolderbaseUnderWaterSite + sep + "dive_profiles";
                if (FileSystemHelper.createDirectory(pathFolderDivingProfilesUnderWaterSite) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE DIVE PROFILE FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE UNDERWATER SITE FOLDER, WHAT: "+e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save the thumbnail of a specific uwsite
         */
        public static bool saveThumbnailImageOfUnderwaterSite(int id_place, int id_underwaterSite, string filename, string file_extension, byte[] bytes)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // Writes into the images folder that createUnderwaterSite made, and returns false
            // without writing if it is missing.
            string absolute_path_underwaterSiteinstance = absolute_pathfolder_dataCache_places + sep + id_place + sep + "underwater_sites" + sep + id_underwaterSite + sep + "images";
            if (FileSystemHelper.isDirectoryExist(absolute_path_underwaterSiteinstance) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save place image, Directory note exist: " + absolute_path_underwaterSiteinstance, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            else
            {
                if (FileSystemHelper.saveFile(bytes, absolute_path_underwaterSiteinstance, filename, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save uwsite image in: " + absolute_path_underwaterSiteinstance, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                else
                {
                    DebugLogHelper.printLog("IXVAVO", "UWSite image saved! ", DebugLogHelper.LOG_TYPE.DONE);
                    return true;
                }
            }
        }
        /*
         * This function allow to create path folder structure of Dive Profile
         * simple check if the Underwater site path folder exist (that directory is created before)
         */
        public static bool createPathFoldersDiveProfile(DiveProfile dp, int idPlace, int idUwSite)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            try
            {
                string pathUwSite = absolute_pathfolder_dataCache_places + sep + idPlace + sep + "underwater_sites" + sep + idUwSite + sep + "dive_profiles";
                // The site's dive_profiles folder must already exist, so createUnderwaterSite has
                // to run first. This method adds the profile folder and its itinerary_pois
                // subfolder, but does not create the site.
                if (FileSystemHelper.isDirectoryExist(pathUwSite) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE DIVE PROFILE DIRECTORY IN PATH, BASE PATH NOT EXIST " + pathUwSite, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // The folder name is dp.id. loadDiveProfileFromCache rebuilds the same segment
                // from its idDiveProfile argument, so the two must be equal.
                string path_diveprofile_id_folder = pathUwSite + sep + dp.id;
                if (FileSystemHelper.createDirectory(path_diveprofile_id_folder) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE DIVE PROFILE DIRECTORY IN PATH: " + pathUwSite, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_diveprofile_itineraryPois_folder = path_diveprofile_id_folder + sep + "itinerary_pois";
                if (FileSystemHelper.createDirectory(path_diveprofile_itineraryPois_folder) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE CONTENTS 3D Directory: " + pathUwSite, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE DIVE PROFILE DIRECTORY IN PATH, WHAT " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to create path folder structure for itinerary pois based on type
         */
        public static bool createPathFolders_Content3DArtefact(Content3D c3D,int idPlace, int idUwSite, int idDiveProfile, int idItineraryPoi)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // The POI folder and its content3D subfolder come from createPathFolders_ItinerayPOI.
            // This method adds content3D/{c3D.id} with image, 3DModel and transformations inside
            // it.
            string pathContennts3D = absolute_pathfolder_dataCache_places + sep + idPlace + sep + "underwater_sites" + sep + idUwSite + sep + "dive_profiles" + sep + idDiveProfile + sep + "itinerary_pois" + sep + idItineraryPoi + sep + "content3D";
            string path_folder_contents3d_c3dId = pathContennts3D + sep + c3D.id;
            // The folders are created in order and the first failure returns false, leaving any
            // earlier folders in place.
            if (FileSystemHelper.createDirectory(path_folder_contents3d_c3dId) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE CONTENT 3D ID FOLDER OF ITINERARY POI IN PATH: " + path_folder_contents3d_c3dId, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            string path_folder_contents3d_c3dId_image = path_folder_contents3d_c3dId + sep + "image";
            if (FileSystemHelper.createDirectory(path_folder_contents3d_c3dId_image) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE IMAGE FOLDER OF CONTENT 3D DIRECTORY IN PATH: " + path_folder_contents3d_c3dId_image, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            string path_folder_contents3d_c3dId_3DModel = path_folder_contents3d_c3dId + sep + "3DModel";
            if (FileSystemHelper.createDirectory(path_folder_contents3d_c3dId_3DModel) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE 3DModel FOLDER OF CONTENT 3D DIRECTORY IN PATH: " + path_folder_contents3d_c3dId_3DModel, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            string path_folder_contents3d_c3dId_transformations = path_folder_contents3d_c3dId + sep + "transformations";
            if (FileSystemHelper.createDirectory(path_folder_contents3d_c3dId_transformations) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE TRANSFORMATIONS FOLDER OF CONTENT 3D DIRECTORY IN PATH: " + path_folder_contents3d_c3dId_transformations, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            return true;
        }
        /*
         * This function allow to create basemap folder, image, 3dmodel, transformations
         */
        public static bool createPathFolders_Basemap(int idBaseMap)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Basemaps live under 3DMaps/{id}, the folder loadDiveProfileFromCache uses for
                // each entry of a profile's contents3D. idBaseMap must equal that Content3D id for
                // the cached files to be found.
                string path_folder_basemap_id = absolute_pathfolder_dataCache_3DMaps + sep + idBaseMap;
                if (FileSystemHelper.createDirectory(path_folder_basemap_id) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE PATH FOLRES BASEMAP", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_basemap_id_3DModel = path_folder_basemap_id + sep + "3DModel";
                if (FileSystemHelper.createDirectory(path_folder_basemap_id_3DModel) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE 3D MODEL FOLDER OF BASEMAP", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_basemap_id_image = path_folder_basemap_id + sep + "image";
                if (FileSystemHelper.createDirectory(path_folder_basemap_id_image) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE IMAGE FOLDER OF BASEMAP", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_basemap_id_transformations = path_folder_basemap_id + sep + "transformations";
                if (FileSystemHelper.createDirectory(path_folder_basemap_id_transformations) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE TRANSFORMATION FOLDER OF BASEMAP", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }catch(Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE PATH FOLRES BASEMAP, WHAT: "+e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save in cache the content3D file of base map
         */
        public static bool saveContent3DFileOfBasemap(byte[] file_bytes, string file_name, string file_extensions, int idBasemap)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Writes into 3DMaps/{id}/3DModel, the folder from which loadDiveProfileFromCache
                // picks an obj file. The folder is not checked here, so createPathFolders_Basemap
                // must have run for this id.
                string path_folder_basemap_id_3DModel = absolute_pathfolder_dataCache_3DMaps + sep + idBasemap + sep + "3DModel";
                Debug.Log("Saving file: " + file_name + "." + file_extensions);
                if (FileSystemHelper.saveFile(file_bytes, path_folder_basemap_id_3DModel, file_name, file_extensions) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE CONTENT 3D FILE INTO BASEMAP FOLDER in path: " + path_folder_basemap_id_3DModel, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }catch(Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE CONTENT 3D FILE INTO BASEMAP FOLDER, WHAT: "+e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save in cache the content3D transformations file of base map
         */
        public static bool saveContent3DTransformationsOfBasema(byte[] file_bytes, string file_name, string file_extensions, int idBasemap)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // loadDiveProfileFromCache reads transformations.json from this folder.
                string path_folder_basemap_id_transformations = absolute_pathfolder_dataCache_3DMaps + sep + idBasemap + sep + "transformations";
                // The reader asks for a file named transformations with extension json, so
                // file_name and file_extensions must be those values for the file to be found.
                if (FileSystemHelper.saveFile(file_bytes, path_folder_basemap_id_transformations, file_name, file_extensions) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE CONTENT 3D TRANSFORMATIONS FILE INTO BASEMAP FOLDER in path: " + path_folder_basemap_id_transformations, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE CONTENT 3D TRANSFORMATION FILE INTO BASEMAP FOLDER, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
          * This function allow to save a thumbnail into 3Dmap folder id
          */
        public static bool saveThumbnailImageIntoBasemapFolder(int idBasemap, byte[] file_bytes, string file_name, string file_extension)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // The thumbnail goes into 3DMaps/{id}/image, the folder loadDiveProfileFromCache
                // assigns to Content3D.image.absolute_cache_resource_pathfolder.
                string path_folder_basemap_id_image = absolute_pathfolder_dataCache_3DMaps + sep + idBasemap + sep + "image";
                if (FileSystemHelper.saveFile(file_bytes, path_folder_basemap_id_image, file_name, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE IMAGE INTO BASEMAP FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE IMAGE INTO BASEMAP FOLDER", DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save the thumbnail of a specific content3d artefact instance inside of itinerary poi
         */
        public static bool saveThumbnailImageOfContent3DArtefact(int id_place, int id_underwaterSite, int idDiveProfile, int idItineraryPOI, int idContent3D, string filename, string file_extension, byte[] bytes)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // The path mirrors the one built by createPathFolders_Content3DArtefact: the POI's
            // content3D/{idContent3D}/image folder.
            string absolute_pathfolder = absolute_pathfolder_dataCache_places + sep + id_place + sep + "underwater_sites" + sep + id_underwaterSite + sep + "dive_profiles" + sep
                                                + idDiveProfile + sep + "itinerary_pois" + sep + idItineraryPOI + sep
                                                + "content3D" + sep + idContent3D + sep
                                                + "image";
            if (FileSystemHelper.isDirectoryExist(absolute_pathfolder) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save content 3d image, Directory note exist: " + absolute_pathfolder, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            else
            {
                if (FileSystemHelper.saveFile(bytes, absolute_pathfolder, filename, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save artefact content 3d image in: " + absolute_pathfolder, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                else
                {
                    DebugLogHelper.printLog("IXVAVO", "artefact content 3D image saved! ", DebugLogHelper.LOG_TYPE.DONE);
                    return true;
                }
            }
        }
        /*
         * This function allows to save the image of a specific itineraryPOI
         */
        public static bool saveImageOfItineraryPoi(int id_place, int id_underwaterSite, int idDiveProfile, int idItineraryPOI, string filename, string file_extension, byte[] bytes)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // Targets the POI's image folder, which loadDiveProfileFromCache assigns to
            // itineraryPoi.image. The file name and extension should match the ones derived there
            // from the web path.
            string absolute_pathfolder = absolute_pathfolder_dataCache_places + sep + id_place + sep + "underwater_sites" + sep + id_underwaterSite + sep + "dive_profiles" + sep
                                                + idDiveProfile + sep + "itinerary_pois" + sep + idItineraryPOI + sep
                                                + "image";
            if (FileSystemHelper.isDirectoryExist(absolute_pathfolder) == false)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save ItineraryPoi image, Directory note exist: " + absolute_pathfolder, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
            else
            {
                if (FileSystemHelper.saveFile(bytes, absolute_pathfolder, filename, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save ItineraryPoi image in: " + absolute_pathfolder, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                else
                {
                    DebugLogHelper.printLog("IXVAVO", "ItineraryPoi image saved! ", DebugLogHelper.LOG_TYPE.DONE);
                    return true;
                }
            }
        }
        /*
         * This function allows to save the file of content 3d artefact inside of cache
         **/
        public static bool saveContent3DFileOfArtefact(byte[] file_byte, string file_name, string file_extensions, int idPlace, int idUwSite, int idDiveProfile, int idItineraryPoi, int idContent3D)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                string absolute_path_3DModel = absolute_pathfolder_dataCache_places + sep + idPlace + sep + "underwater_sites" + sep + idUwSite + sep + "dive_profiles" + sep
                                                + idDiveProfile + sep + "itinerary_pois" + sep + idItineraryPoi + sep
                                                + "content3D" + sep + idContent3D + sep
                                                + "3DModel";
                // Writes into the POI-level 3DModel folder, which loadDiveProfileFromCache scans
                // for an obj file when the POI has content_3D. The existence check returns false
                // before any write.
                if (FileSystemHelper.isDirectoryExist(absolute_path_3DModel) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save artefact content file, Directory note exist: " + absolute_path_3DModel, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                if (FileSystemHelper.saveFile(file_byte, absolute_path_3DModel, file_name, file_extensions) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save artefact content file in path: " + absolute_path_3DModel, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }catch(Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save artefact content file, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allows os create foldres of itineray poi based on the type
         */
        public static bool createPathFolders_ItinerayPOI(int idPlace, int idUwSite, int idDiveProfile, int idItinerayPOI)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                string path_folder_itineraryPoi = absolute_pathfolder_dataCache_places + sep + idPlace + sep + "underwater_sites" + sep + idUwSite + sep + "dive_profiles" + sep + idDiveProfile + sep
                   + "itinerary_pois" + sep + idItinerayPOI;
                // Creates the POI folder and all four subfolders whatever the POI's type. The
                // image, photo and sketch note saves then find their target, and
                // createPathFolders_Content3DArtefact can build inside content3D.
                if (FileSystemHelper.createDirectory(path_folder_itineraryPoi) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE ITINERARY POI PATH FOLDERS", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_itineraryPoi_image = path_folder_itineraryPoi + sep + "image";
                if (FileSystemHelper.createDirectory(path_folder_itineraryPoi_image) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE IMAGE FOLDER OF ITINERARY POI", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_itineraryPoi_photo= path_folder_itineraryPoi + sep + "photo";
                if (FileSystemHelper.createDirectory(path_folder_itineraryPoi_photo) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE PHOTO FOLDER OF ITINERARY POI", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_itineraryPoi_sketchNote = path_folder_itineraryPoi + sep + "sketch_note";
                if (FileSystemHelper.createDirectory(path_folder_itineraryPoi_sketchNote) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE SKETCH NOTE FOLDER OF ITINERARY POI", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                string path_folder_itineraryPoi_content3D = path_folder_itineraryPoi + sep + "content3D";
                if (FileSystemHelper.createDirectory(path_folder_itineraryPoi_content3D) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE CONTENT 3D FOLDER OF ITINERARY POI", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }catch(Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CREATE ITINERARY POI PATH FOLDERS, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to search, based on a diveprofile, his id_place for saving funactions
         */
        public static int searchIDPlaceFromDiveProfile(DiveProfile diveProfile)
        {
            try
            {
                // Walks places.json as data[], then underwater_sites[], then dive_profiles[], and
                // returns the place id of the first dive profile whose id equals diveProfile.id.
                // For profile 7 listed under site 2 of place 5, the result is 5. A missing file or
                // a missing key ends in the catch.
                string _jsonString = FileSystemHelper.readFile(absolute_pathfolder_jsonCache_jsonPlaces, "places", "json");
                JObject jObject = JObject.Parse(_jsonString);
                var dataElements = jObject["data"].Value<JArray>();
                foreach (JObject dataItem in dataElements)
                {
                    int id_place = dataItem["id"].Value<int>();
                    //**************GESTIONE UWSites
                    JArray jsonUwSites = dataItem["underwater_sites"].Value<JArray>();
                    foreach (JObject jsonUwSite in jsonUwSites)
                    {
                        JArray jsonDiveProfiles = jsonUwSite["dive_profiles"].Value<JArray>();
                        foreach (JObject jsonDiveProfile in jsonDiveProfiles)
                        {
                            int idDiveProfile = jsonDiveProfile["id"].Value<int>();
                            // Returns from inside the nested loops at the first hit. A profile id
                            // listed under more than one place gives the place that comes earlier
                            // in the array.
                            if (diveProfile.id == idDiveProfile)
                                return id_place;
                        }
                    }
                }
                // -1 means the loops finished without a match. The catch also returns -1, so
                // callers cannot tell the two cases apart.
                return -1;
            }
            catch(Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "ERROR DURING SEARCH ID PLACE IN JSON PLACES CACHE, WHAT: "+e, DebugLogHelper.LOG_TYPE.ERROR);
                return -1;
            }
        }
        /*
         * This function allow to search and return the value of tag in divesession inside of the cache
         */
        public static string getTagValueInFile(string _tag, string _absolute_file_path, string _file_name, string _file_extension)
        {
            char sep = FileSystemHelper.getDirectorySeparator();
            // The full path is built only for the log messages. The read itself passes folder,
            // name and extension to readFileLines.
            string absolute_path_total = _absolute_file_path + sep + _file_name + "." + _file_extension;
            try
            {
                // A null or unreadable line array throws into the outer catch, which logs the
                // problem and falls through to the null return.
                string[] lines = FileSystemHelper.readFileLines(_absolute_file_path, _file_name, _file_extension);
                foreach (string line in lines)
                {
                    try
                    {
                        // Splits on every colon. The first token is the tag, compared
                        // case-insensitively, so "[TYPE]" matches "[type]". A line without a colon
                        // has only one token and cannot match a tag.
                        string token = line.Split(':')[0];
                        string[] tokens = line.Split(':');
                        if (string.Compare(token, _tag, true) == 0)
                        {
                            string returnedString = "";
                            // Joins every token after the tag back together with colons, so values
                            // that contain colons survive. For "[comment]:see a:b" the tokens are
                            // "[comment]", "see a" and "b", and the result is "see a:b".
                            for (int i = 1; i < tokens.Length; i++)
                            {
                                returnedString += tokens[i];
                                if (i + 1 < tokens.Length)
                                    returnedString += ":";
                            }
                            // The first matching line wins, so a duplicate tag appended later in
                            // the file is never returned.
                            return returnedString;
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLogHelper.printLog("IXVAVO", "UNABLE TO RECOGNIZE TAG IN FILE: " + absolute_path_total + ":" + e, DebugLogHelper.LOG_TYPE.ERROR);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "UNABLE TO READ FILE: " + absolute_path_total + ":" + e, DebugLogHelper.LOG_TYPE.ERROR);
            }
            // null means the tag is absent or the file could not be read. Callers that parse the
            // value throw on it.
            return null;
        }
        /*
         * This function saves the duration of the divesession
         */
        public static bool closeDiveSessionInstance(DiveSession diveSession)
        {
            try
            {
                // avemos getRuntime duration live on diveSession, so I need only to save 3 number and the duration
                string dive_general_info_text = "";
                // Appends closing lines to dive_general_info.txt. Duration and the three counts
                // come from the in-memory session, so they reflect only items added to its lists.
                // For duration 1800, 3 photos, 1 sketch note and no textual notes, it appends
                // [dive_duration]:1800, [photos_number]:3, [sketch_notes_number]:1,
                // [textual_notes_number]:0 and [divesession_completed]:true.
                dive_general_info_text += "[dive_duration]:" + diveSession.duration + "\n";
                dive_general_info_text += "[photos_number]:" + diveSession.photos.Count + "\n";
                dive_general_info_text += "[sketch_notes_number]:" + diveSession.sketchNotes.Count + "\n";
                dive_general_info_text += "[textual_notes_number]:" + diveSession.textualNotes.Count + "\n";
                dive_general_info_text += "[divesession_completed]:true" + "\n";
                // Calling this twice appends a second block. Because getTagValueInFile returns the
                // first match, readers keep seeing the first duration.
                if (FileSystemHelper.appendTextToFile(dive_general_info_text, diveSession.absolute_basepath, "dive_general_info", "txt") == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT CLOSE DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT CLOSE DIVE SESSION, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save a textualoNote into the target divesession
         */
        public static bool saveTargetTextualNoteIntoDiveSession(string diveSessionKey, int textualNoteID, TextualNote textualNote)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Each textual note gets its own folder textual_notes/{textualNoteID}. The
                // info.txt in it is what loadDiveSessionFromCache reads, tag by tag.
                string pathFolderDiveSession = absolute_pathfolder_dataCache_diveSessions + sep + diveSessionKey + sep + "textual_notes" + sep + textualNoteID;
                if (FileSystemHelper.createDirectory(pathFolderDiveSession) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE TEXTUAL NOTE INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // save information into info.txt
                string info_text = "";
                // The comment keeps to one line: backslashes and line breaks are written as \\, \n
                // and \r, and read back by loadDiveSessionFromCache.
                info_text += "[comment]:" + textualNote.comment.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r") + "\n";
                // Coordinates use the current culture's default double formatting, and
                // loadDiveSessionFromCache reads them back with double.Parse under the same
                // default.
                info_text += "[latitude]:" + textualNote.gps_coordinate.latitude + "\n";
                info_text += "[longitude]:" + textualNote.gps_coordinate.longitude + "\n";
                info_text += "[altitude]:" + textualNote.gps_coordinate.altitude + "\n";
                info_text += "[sensors]:" + textualNote.sensors_values + "\n";
                // The timestamp is converted to local time and written in the current culture's
                // default DateTime format. Photos use a fixed invariant format instead.
                info_text += "[timestamp]:" + textualNote.timestamp.ToLocalTime() + "\n";
                if (FileSystemHelper.saveFile(info_text, pathFolderDiveSession, "info", "txt") == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE TEXTUAL NOTE INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE TEXTUAL NOTE INTO DIVE SESSION, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save a photo into the target divesession
         */
        public static bool saveTargetPhotoIntoDiveSession(string diveSessionKey, int photoID, Photo photo, byte[] photoImage)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                string pathFolderDiveSession = "";
                // The photo type picks the recreative or reconstruction folder, compared
                // case-insensitively. createDiveSessionInstance created both folders, and
                // loadDiveSessionFromCache scans both.
                if (string.Compare("recreative", photo.type, true)==0)
                    pathFolderDiveSession = absolute_pathfolder_dataCache_diveSessions + sep + diveSessionKey + sep + "photos" + sep + "recreative" + sep + photoID;
                else if(string.Compare("reconstruction", photo.type, true) == 0)
                    pathFolderDiveSession = absolute_pathfolder_dataCache_diveSessions + sep + diveSessionKey + sep + "photos" + sep + "reconstruction" + sep + photoID;
                if (FileSystemHelper.createDirectory(pathFolderDiveSession) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE PHOTO INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // save photo image
                // here the image PATH cannot be saved, so it is better to save every time the image from this function
                if (FileSystemHelper.saveFile(photoImage, pathFolderDiveSession, photo.filename, photo.fileExtension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE PHOTO INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // save informations into info.txt
                string info_text = "";
                // These tag names must match the ones loadDiveSessionFromCache asks for. [type] is
                // read back into photo.type on its own, independent of the folder the photo sits
                // in.
                info_text += "[file_name]:" + photo.filename + "\n";
                info_text += "[file_extension]:" + photo.fileExtension + "\n";
                info_text += "[type]:" + photo.type + "\n";
                info_text += "[width]:" + photo.width + "\n";
                info_text += "[height]:" + photo.height + "\n";
                info_text += "[latitude]:" + photo.gps_coordinate.latitude + "\n";
                info_text += "[longitude]:" + photo.gps_coordinate.longitude + "\n";
                info_text += "[altitude]:" + photo.gps_coordinate.altitude + "\n";
                info_text += "[sensors]:" + photo.sensors_values + "\n";
                // A fixed pattern with the invariant culture keeps this timestamp independent of
                // the device's culture, for example with hours always in 24-hour form.
                info_text += "[timestamp]:" + photo.timestamp.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\n";
                // info.txt is written after the image, so a failure here leaves the image file in
                // the folder without its info.
                if (FileSystemHelper.saveFile(info_text, pathFolderDiveSession, "info", "txt") == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE PHOTO INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE PHOTO INTO DIVE SESSION, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save a sketch note into target divesession
         */
        public static bool saveTargetSketchNoteIntoDiveSession(string diveSessionKey, int sketchNoteID, SketchNote sketchNote, byte[] sketchNoteImage)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Each sketch note of a session is stored as sketch_notes/{sketchNoteID}, holding
                // the image file and an info.txt.
                string pathFolderDiveSession = absolute_pathfolder_dataCache_diveSessions + sep + diveSessionKey + sep + "sketch_notes" + sep + sketchNoteID;
                if (FileSystemHelper.createDirectory(pathFolderDiveSession) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE SKETCH NOTE INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // save sketch note image
                // here the image PATH cannot be saved, so it is better to save every time the sketch note image from this function
                if (FileSystemHelper.saveFile(sketchNoteImage, pathFolderDiveSession, sketchNote.filename, sketchNote.fileExtension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE SKETCH NOTE INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // save informations into info.txt
                string info_text = "";
                // Unlike the photo info, no [type] tag is written, and the loader asks for none
                // for sketch notes.
                info_text += "[file_name]:" + sketchNote.filename + "\n";
                info_text += "[file_extension]:" + sketchNote.fileExtension + "\n";
                info_text += "[width]:" + sketchNote.width + "\n";
                info_text += "[height]:" + sketchNote.height + "\n";
                info_text += "[latitude]:" + sketchNote.gps_coordinate.latitude + "\n";
                info_text += "[longitude]:" + sketchNote.gps_coordinate.longitude + "\n";
                info_text += "[altitude]:" + sketchNote.gps_coordinate.altitude + "\n";
                info_text += "[sensors]:" + sketchNote.sensors_values + "\n";
                info_text += "[timestamp]:" + sketchNote.timestamp.ToLocalTime() + "\n";
                if (FileSystemHelper.saveFile(info_text, pathFolderDiveSession, "info", "txt") == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE SKETCH NOTE INTO DIVE SESSION", DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "CANNOT SAVE SKETCH NOTE INTO DIVE SESSION, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save target photo into itinerary poi
         */
        public static bool saveTargetPhotoIntoItinerayPOI(int idPlace, int idUwSite, int idDiveProfile, int idItineraryPOI, byte[] file_bytes, string file_name, string file_extension)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Saves into the POI photo folder, which must already exist from
                // createPathFolders_ItinerayPOI. loadDiveProfileFromCache later points
                // itineraryPoi.photo there and expects the file name derived from the photo's web
                // path.
                string path_targetfHoto_id = absolute_pathfolder_dataCache_places + sep + idPlace + sep + "underwater_sites" + sep + idUwSite + sep + "dive_profiles" + sep
                                                + idDiveProfile + sep + "itinerary_pois" + sep + idItineraryPOI + sep
                                                + "photo";
                if(FileSystemHelper.isDirectoryExist(path_targetfHoto_id) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save target photo of itinerary poi, Directory note exist: " + path_targetfHoto_id, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // The file is written only after the folder check passes. A false from saveFile is
                // logged and returned as false.
                if(FileSystemHelper.saveFile(file_bytes, path_targetfHoto_id, file_name, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save target photo of itinerary poi in: " + path_targetfHoto_id, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                DebugLogHelper.printLog("IXVAVO", "Target Photo of Itinerary POI saved! ", DebugLogHelper.LOG_TYPE.DONE);
                return true;
            }catch(Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "Canno save target photo of itinerary poi, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
        /*
         * This function allow to save sketch note into itinerary poi
         */
        public static bool saveTargetSketchNoteIntoItinerayPOI(int idPlace, int idUwSite, int idDiveProfile, int idItineraryPOI, byte[] file_bytes, string file_name, string file_extension)
        {
            try
            {
                char sep = FileSystemHelper.getDirectorySeparator();
                // Follows the same pattern for the POI's sketch_note folder, which
                // loadDiveProfileFromCache later assigns to itineraryPoi.sketch_note.
                string path_folder_itineraryPoi_sketchNote = absolute_pathfolder_dataCache_places + sep + idPlace + sep + "underwater_sites" + sep + idUwSite + sep + "dive_profiles" + sep
                                                + idDiveProfile + sep + "itinerary_pois" + sep + idItineraryPOI + sep
                                                + "sketch_note";
                if (FileSystemHelper.isDirectoryExist(path_folder_itineraryPoi_sketchNote) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save sketch note of itinerary poi, Directory note exist: " + path_folder_itineraryPoi_sketchNote, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                // The name and extension given here must match the ones loadDiveProfileFromCache
                // derives from the sketch note's web path for the file to be found.
                if (FileSystemHelper.saveFile(file_bytes, path_folder_itineraryPoi_sketchNote, file_name, file_extension) == false)
                {
                    DebugLogHelper.printLog("IXVAVO", "Cannot save sketch note of itinerary poi in: " + path_folder_itineraryPoi_sketchNote, DebugLogHelper.LOG_TYPE.ERROR);
                    return false;
                }
                DebugLogHelper.printLog("IXVAVO", "sketch note of itiinerary poi saved! ", DebugLogHelper.LOG_TYPE.DONE);
                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("IXVAVO", "Cannot save sketch note of itinerary poi, what: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }
    }
}
