/*
 * Manages the level's scripted scenes: preload and unload them, check whether they are loading or
 * ready, start or interrupt them, and read each scene's custom triggers.
 */
using System.Collections.Generic;
using Carbon.Simulation.Data;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public interface INISLoaderService
    {
        void PreloadNIS(LevelNISDescriptor nisDescriptor);
        void UnloadNIS(LevelNISDescriptor nisDescriptor);
        bool IsSceneLoading(LevelNISDescriptor nisDesc);
        bool IsSceneReady(LevelNISDescriptor nisDesc);
        void UnloadAllScenes();
        List<NISCustomTrigger> GetCustomTriggersForNIS(LevelNISDescriptor nisDesc);
        /// <summary>
        /// The level's scene of that name.
        /// </summary>
        LevelNISDescriptor GetNIS(string nisName);
        /// <summary>
        /// Scenes are addressed by descriptor here, and GetNIS gives the descriptor for a scene
        /// name.
        /// </summary>
        void StartNIS(LevelNISDescriptor nisDesc);
        void InterruptNIS(LevelNISDescriptor nisDesc);
    }
}
