/*
 * Holds campaign progress in memory and loads or saves mission data as JSON files. Campaign
 * progress goes through a static field: SaveCampaignProgress writes it and
 * GetCurrentCampaignProgress reads it. GetCampaignProgress reads a file into a second static field
 * and returns that result. SaveProgressToFile writes mission data to a file. Errors are logged
 * rather than thrown, and callers learn of failure through an out flag or a bool.
 */
using Carbon.Core;
using LitJson;
using System;
using System.IO;

namespace Carbon.Simulation.SaveLoad
{
    public static class SaveLoadManager
    {
        /// <summary>
        /// Null until SaveCampaignProgress is first called.
        /// </summary>
        private static CampaignProgressSaveData? sCampaignProgress;
        /// <summary>
        /// A failed load resets this to null, so an earlier successful result is never returned
        /// after a failure.
        /// </summary>
        private static MissionSaveData? sMissionData;

        /// <summary>
        /// Stores the reference in memory only; nothing is written to disk here.
        /// </summary>
        public static void SaveCampaignProgress(CampaignProgressSaveData campaignProgress)
        {
            sCampaignProgress = campaignProgress;
        }

        public static MissionSaveData? GetCampaignProgress(string savePath, out bool errored)
        {
            // A missing file is not treated as an error: the method returns null with errored
            // false, so callers can tell "no save yet" apart from "unreadable save".
            if (!Carbon.Core.IO.File.Exists(savePath))
            {
                errored = false;
                return null;
            }

            TextReader streamReader = null;
            JsonReader jsonReader = null;

            try
            {
                streamReader = Carbon.Core.IO.File.OpenText(savePath, true);
                jsonReader = new JsonReader(streamReader);
                sMissionData = JsonMapper.ToObject<MissionSaveData>(streamReader);
                errored = false;
            }
            catch (Exception ex)
            {
                // The exception is swallowed here; the caller sees errored as true and a null
                // result.
                Log.Error(Log.Channel.Mission, "There was an error loading your campaign progress file.  Defaulting to no-progress. ({0} at {1})", ex.Message, ex.StackTrace);
                sMissionData = null;
                errored = true;
            }
            finally
            {
                // These run on both success and failure, so readers opened before an exception are
                // still released.
                if (jsonReader != null) jsonReader.Close();
                if (streamReader != null) streamReader.Dispose();
            }

            return sMissionData;
        }

        public static CampaignProgressSaveData? GetCurrentCampaignProgress()
        {
            return sCampaignProgress;
        }

        public static bool SaveProgressToFile(string savePath, MissionSaveData missionData)
        {
            TextWriter streamWriter = null;
            bool successful = false;

            try
            {
                streamWriter = Carbon.Core.IO.File.CreateText(savePath, true);

                JsonWriter jsonWriter = new JsonWriter(streamWriter)
                {
                    TypeHint = true
                };

                JsonMapper.ToJson(missionData, jsonWriter);

                // Closing flushes the JSON before success is reported; the Dispose in finally
                // covers the exception path.
                streamWriter.Close();

                successful = true;
            }
            catch (Exception ex)
            {
                // Failures are logged, and the method returns false instead of throwing.
                Log.Exception(Log.Channel.Default, "An error occured while writing your progress file: {0}", new object[]
                {
                    ex
                });
            }
            finally
            {
                if (streamWriter != null) streamWriter.Dispose();
            }

            return successful;
        }
    }
}
