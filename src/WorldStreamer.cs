/*
 * Streams world meshes and smashable props in and out around the camera from a binary file packed
 * in the application archive. Start calls OpenStream once to read a table of objects, a grid of
 * sectors that each list the table entries visible from them, and the smashable names. The reader
 * stays open for later seeks. Each frame, once a car is found, UpdateStream finds the sectors that
 * meet the camera frustum, unloads every unwanted entry and loads a capped number of wanted,
 * visible ones. Meshes reuse pooled CachedMesh objects, and usedPoolIndexes maps each entry to its
 * slot in the used list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// This class pulls in world geometry data necessary for optimizing the
/// complexity of the world around the player.
/// </summary>
public class WorldStreamer : MonoBehaviour {
    /// <summary>
    /// When false, UpdateStream returns at once, and everything already loaded stays as it is.
    /// </summary>
    private static DebugOptionBool updateWorldStreamer = new DebugOptionBool("Streamer/DoUpdate", true);
    /// <summary>
    /// When true, mesh data is still read and its triangles counted, but none of it is assigned to
    /// the Unity mesh, the renderer or the lightmap index.
    /// </summary>
    private static DebugOptionBool doUpdateButNoLoading = new DebugOptionBool("Streamer/UpdateButNoLoading", false);
    /// <summary>
    /// Per-frame cap on objects queued for loading: default 50, range 1 to 50. UpdateStream
    /// replaces it whenever loadTest is 3 or more.
    /// </summary>
    public static DebugOption numMeshesToLoadPerFrame = new DebugOption("Streamer/LoadsPerFrame", 50, 1, 50);
    private static DebugStat stat_numLoaded = new DebugStat("Strm: # Loaded", 0);
    private static DebugStat stat_numWanted = new DebugStat("Strm: # Wanted", 0);
    /// <summary>
    /// Shown in units of 1024 triangles, rounded up.
    /// </summary>
    private static DebugStat stat_polyCount = new DebugStat("Strm: PolyCount", 0);
    /// <summary>
    /// Selects how priority levels 1 and 2 are admitted in UpdateStream. At 3 or more it also sets
    /// the per-frame cap to its own value minus one.
    /// </summary>
    private static DebugOption loadTest = new DebugOption("Streamer/Load Test", 0, 0, 21);

    private static WorldStreamer instance = null;   // Set on Awake, null on destroy

    // Where the binary file containing WorldStreamer data should be stored in the source project
    public static readonly string StreamSavePath = "FundleDependencies/StreamedWorldData/AddToXCode/";

    /// <summary>
    /// Appended to streamFile to form the archive entry name assets/&lt;streamFile&gt;.streamdata
    /// that OpenStream opens.
    /// </summary>
    public static readonly string StreamFileExtension = ".streamdata";

    public string streamFile;
    /// <summary>
    /// Not serialized, so Unity keeps no saved value and it starts as true. While true, priorities
    /// are ignored and objects load in table order up to the per-frame cap.
    /// </summary>
    [NonSerialized] public bool ignorePriorityAndLoadAll = true;

    public static DebugOption loadRate = new DebugOption("Streamer/Rate", 10000, 5000, 20000);
    public static DebugOption loadRange = new DebugOption("Streamer/Range", 2, 1, 5);
    public static DebugOptionBool useCameraCulling = new DebugOptionBool("Streamer/Use Camera-based culling", true);

    /// <summary>
    /// The stream and reader stay open after OpenStream because every mesh load seeks back into
    /// them for its vertex and placement data.
    /// </summary>
    private Stream stream;
    private BinaryReader reader;
    private BinaryFormatter formatter;
    /// <summary>
    /// Filled from the WorldSplitter's unique materials on the first UpdateStream. Submesh material
    /// indices index into this array.
    /// </summary>
    private Material[] streamMaterials;
    /// <summary>
    /// sectors is indexed by the order sectors appear in the file. sectorGrid maps a cell x,z to
    /// the same Sector, or to null for an empty cell.
    /// </summary>
    private Sector[] sectors;
    private Sector[,] sectorGrid;
    private int gridWidth;
    private int gridDepth;

    /// <summary>
    /// While camera culling is on, UpdateStream sets this to -1 every frame.
    /// </summary>
    private int currentSector = -1;


    /// <summary>
    /// One visited flag per sector for the neighbour search in FindCurrentSectors_Cam, cleared at
    /// the start of each search.
    /// </summary>
    private bool[] usedSectorCandidates;
    /// <summary>
    /// The sectors found in the previous frame, used as seeds for the next frame's neighbour
    /// search.
    /// </summary>
    private List<int> activeSectors;
    private Smashable[] smashableNames;


    private GameObject streamRoot;
    private GameObject player;
    private WorldSplitter worldSplitter;
    /// <summary>
    /// usedMeshes holds the cached meshes currently showing a table entry, and freeMeshes holds the
    /// ones ready for reuse. Their combined count only grows, up to the largest wanted count seen.
    /// </summary>
    private List<CachedMesh> usedMeshes = new List<CachedMesh>();
    private List<CachedMesh> freeMeshes = new List<CachedMesh>();
    /// <summary>
    /// For each table entry, its index in usedMeshes, or 65535 when it holds no cached mesh.
    /// </summary>
    private ushort[] usedPoolIndexes;
    /// <summary>
    /// One flag per table entry, rebuilt each frame from the visible nodes of the active sectors.
    /// </summary>
    private bool[] wantedMeshes;
    /// <summary>
    /// Empty until OpenStream reads the stream, so a streamer that never started unloads nothing.
    /// </summary>
    private StreamObject[] toc = new StreamObject[0];
    /// <summary>
    /// Set by the camera sector search and reused in the same frame to cull single objects.
    /// </summary>
    private Plane[] cameraPlanes;
    private bool firstLoad = true;
    /// <summary>
    /// Incremented on each successful load and decremented on each unload, then reported as a debug
    /// stat.
    /// </summary>
    private int numObjectsLoaded = 0;
    private float lastLoadTime;

    /// <summary>
    /// The 3x3 block of cell offsets around a sector, including the sector itself at 0,0.
    /// </summary>
    private int[,] NeighborOffsets = { { -1, -1 }, { 0, -1 }, { 1, -1 },
                                       { -1,  0 }, { 0,  0 }, { 1,  0 },
                                       { -1,  1 }, { 0,  1 }, { 1,  1 }  };

    #region Data definitions

    /// <summary>
    /// One table-of-contents entry. The type byte that OpenStream reads picks the subclass, and the
    /// bounds are decoded from the packed bytes the first time they are needed.
    /// </summary>
    public class StreamObject {
        public Type type;
        public byte priority;   // Used for staggering meshes that don't need immediate loading?
        public ushort boundsSectorIdx;
        /// <summary>
        /// The low byte is the min fraction and the high byte the max fraction, each from 0 to 255
        /// of the sector's content bounds along that axis.
        /// </summary>
        public ushort boundsXMinMax; // Two 8-bit numbers in one.
        public ushort boundsYMinMax; // Two 8-bit numbers in one.
        public ushort boundsZMinMax; // Two 8-bit numbers in one.
        /// <summary>
        /// Starts as an all-zero Bounds. UpdateStream decodes it and stores the result the first
        /// time it finds min at the origin.
        /// </summary>
        public Bounds bounds;
        public bool isLoaded;
        /// <summary>
        /// Set from the triangle count each time the mesh is loaded.
        /// </summary>
        public ushort numPolys;

        public enum Type : byte {
            None,
            Mesh,
            Smashable
        };

        /// <summary>
        /// Reads 9 bytes: the priority byte, then four little-endian 16-bit values for the sector
        /// index and the three packed axis pairs.
        /// </summary>
        public virtual void Read(BinaryReader reader) {
            priority = reader.ReadByte();
            boundsSectorIdx = reader.ReadUInt16();
            boundsXMinMax = reader.ReadUInt16();
            boundsYMinMax = reader.ReadUInt16();
            boundsZMinMax = reader.ReadUInt16();
        }
    }

    public class StreamMeshFileLookup : StreamObject {
        /// <summary>
        /// Both offsets are absolute positions in the stream, used with Seek from the beginning.
        /// </summary>
        public uint uniqueDataOffset;   // Actual object, materials, etc.
        public uint sharedDataOffset;   // Meshes shared by multiple objects

        /// <summary>
        /// Adds two 32-bit offsets, so a mesh entry takes 17 bytes after its type byte.
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            uniqueDataOffset = reader.ReadUInt32();
            sharedDataOffset = reader.ReadUInt32();
        }
    }

    public class StreamSmashableInstance : StreamObject {
        /// <summary>
        /// Index into the smashable name table that OpenStream reads.
        /// </summary>
        public UInt16 which;
        /// <summary>
        /// Yaw in 256 steps of a full turn.
        /// </summary>
        public Byte heading;

        public UInt16 whichSector;
        /// <summary>
        /// Position inside whichSector's content bounds, as fractions from 0 to 255 along x and z.
        /// </summary>
        public Byte sectorPosX;
        public Byte sectorPosZ;

        public enum ERespawnState : byte {
            /// <summary>
            /// SPAWN_WHEN_READY lets LoadObject_Smashable spawn the object.
            /// WAIT_FOR_OFFSCREEN_TIMEOUT blocks spawning until UnloadObject sees the entry
            /// unwanted more than five seconds after destroyedTime.
            /// </summary>
            SPAWN_WHEN_READY,
            WAIT_FOR_OFFSCREEN_TIMEOUT
        }

        public GameObject spawnedObject;
        public GameObject persistentObjectToDestroy;
        /// <summary>
        /// Shared with the spawned SmashableScript, so effects it leaves behind can still be
        /// reached after the spawned object is gone.
        /// </summary>
        public SmashableScript.PersistentEffectTracker persistentEffectTracker;
        public float destroyedTime;
        public ERespawnState respawnState;

        /// <summary>
        /// Adds 7 bytes after the base fields, so a smashable entry takes 16 bytes after its type
        /// byte.
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            which = reader.ReadUInt16();
            heading = reader.ReadByte();
            whichSector = reader.ReadUInt16();
            sectorPosX = reader.ReadByte();
            sectorPosZ = reader.ReadByte();
        }
    }

    /// <summary>
    /// Reads a 32-bit index count, then that many 16-bit indices widened to int, then a 32-bit
    /// material index. This is the same layout LoadObject_StreamMesh reads for each submesh.
    /// </summary>
    public class SubMesh {
        public int[] faces;
        public int materialIndex;

        // Used to read binary data
        public SubMesh (BinaryReader reader) {
            int count = reader.ReadInt32();
            faces = new int[count];
            for (int i = 0; i < count; ++i) {
                faces[i] = reader.ReadUInt16();
            }
            materialIndex = reader.ReadInt32();
        }
    }

    /// <summary>
    /// A pooled GameObject whose MeshFilter shares one Mesh. On each reuse the mesh is cleared and
    /// refilled rather than created again.
    /// </summary>
    public class CachedMesh {
        public GameObject gameObject;
        public Mesh mesh;
        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;
        public Material[] materials;
    }

    public class Sector {
        public int x;
        public int z;
        public int sectorIndex;
        public Bounds contentBounds = new Bounds();
        /// <summary>
        /// Indices into the table of contents for the objects visible from this sector.
        /// </summary>
        public ushort[] visibleNodes;

        /// <summary>
        /// Reads two 32-bit cell coordinates, six floats for the center and extents, then a 16-bit
        /// count and that many 16-bit table indices. With 10 visible nodes that comes to 8 + 24 + 2
        /// + 20 = 54 bytes.
        /// </summary>
        public void Read (BinaryReader reader) {
            this.x = reader.ReadInt32();
            this.z = reader.ReadInt32();

            Vector3 center = new Vector3();
            Vector3 extents = new Vector3();

            center.x = reader.ReadSingle();
            center.y = reader.ReadSingle();
            center.z = reader.ReadSingle();

            extents.x = reader.ReadSingle();
            extents.y = reader.ReadSingle();
            extents.z = reader.ReadSingle();            

            contentBounds.center = center;
            contentBounds.extents = extents;

            // Visible node index data
            int visibleNodesCount = reader.ReadUInt16();
            visibleNodes = new ushort[visibleNodesCount];
            for (int i = 0; i < visibleNodesCount; ++i) { visibleNodes[i] = reader.ReadUInt16(); }
        }
    }

    /// <summary>
    /// name comes from the file. prefab stays null until LoadObject_Smashable first loads it, and
    /// from then on it serves every instance with that name.
    /// </summary>
    private class Smashable {
        public string name;
        public UnityEngine.Object prefab;
    }
    #endregion

	// Use this for initialization
	void Start () {
        // Create 'sibling' to keep our sectors clean
        streamRoot = new GameObject();
        streamRoot.name = "stream_root";
        // Kept at the origin. Pooled mesh objects become its children and are placed by world
        // position.
        streamRoot.transform.position = Vector3.zero;
        
        Debug.Log("Loading stream " + streamFile);

        // Read in the stream
        OpenStream();

        // Remove attached stream data
        MemoryWarningHandler.UnloadUnusedAssets();
    }

    void OnDestroy () {
        WorldStreamer.instance = null;
    }

    public static WorldStreamer get() { return instance; }
    void Awake () {
        WorldStreamer.instance = this;
    }

    // Find and validate player, set position
    bool UpdateCar () {
        // The car is looked up every frame. When none is found, the last known player is kept, and
        // the check below treats a destroyed player GameObject as null.
        CarControl car = CarControl.get();
        if (car) {
            player = car.gameObject;
        }

        if (player != null) {
            // Moves the streamer onto the player's position.
            this.gameObject.transform.position = player.transform.position;
            return true;
        }

        return false;
    }

    // Update the list of meshes that should be loaded
    void UpdateStream () {
        if (!updateWorldStreamer) { return; }

        // Acquire world splitter, used for material checks
        if (worldSplitter == null) {
            // Looked up only until it is found. While it is missing, UpdateStream logs an error
            // and returns every frame without streaming anything.
            worldSplitter = FindObjectOfType(typeof(WorldSplitter)) as WorldSplitter;
            if (worldSplitter == null) {
                Debug.LogError("Unable to locate a WorldSplitter object for this streamed scene!");
                return;
            }

            streamMaterials = worldSplitter.uniqueMaterials;
        }

        // Contains a list of all the indexes into toc that should be streamed in
        if (wantedMeshes == null) {
            // Allocated once at the table size. Later frames only clear it, so one frame's result
            // never carries into the next.
            wantedMeshes = new bool[toc.Length];
        } else {
            Array.Clear(wantedMeshes, 0, toc.Length);
        }

        int numMeshesWanted = 0;
        int numPolysLoaded = 0;

        // With camera culling on, sectorIdx is -1 and the condition below is always true, so the
        // sector search runs every frame.
        int sectorIdx = (useCameraCulling == true) ? -1 : FindCurrentSector();
        if (useCameraCulling || (sectorIdx != currentSector && sectorIdx != -1)) {
            currentSector = sectorIdx;

            // Passing in the previous result lets the search start from last frame's sectors
            // instead of scanning all of them.
            activeSectors = FindCurrentSectors(activeSectors);

            foreach (int sectorIndex in activeSectors) {
                Sector sector = sectors[sectorIndex];
                if (sector == null) { continue; }
                if (sector.visibleNodes == null) { continue; }
                foreach (ushort visibleIndex in sector.visibleNodes) {
                    // Several sectors can list the same object; this check counts each wanted
                    // object only once.
                    if (wantedMeshes[visibleIndex]) { continue; }
                    wantedMeshes[visibleIndex] = true;
                    ++numMeshesWanted;
                }
            }
        }

        stat_numWanted.value = numMeshesWanted;

        if (firstLoad) {
            firstLoad = false;
        }

        // Count how many meshes we should allocate.
        int totalCachedMeshes = usedMeshes.Count + freeMeshes.Count;
        int totalNeededMeshes = numMeshesWanted - totalCachedMeshes;
        if (totalNeededMeshes > 0)
        {
            for (int m = 0; m < totalNeededMeshes; ++m)
            {
                freeMeshes.Add(new CachedMesh());
            }
        }

        // Limit the number of meshes we allow to be loaded over time
        int numLoads = (int)(float)numMeshesToLoadPerFrame;
        // For example, a loadTest of 6 gives a cap of 5 loads this frame.
        if ((float)loadTest >= 3.0f) { numLoads = (int)(float)loadTest - 1; }

        // Iterate and load all the meshes we should be loading
        int[] meshesToLoad = null;
        int numMeshesPendingLoad = 0;
        int[,] priorityMeshesToLoad = null;
        int[] numPriorityMeshesPendingLoad = null;
        // The flat queue holds at most numLoads indices. The priority queue keeps numLoads slots
        // for each of levels 0, 1 and 2.
        if (ignorePriorityAndLoadAll) {
            meshesToLoad = new int[numLoads];
        } else {
            priorityMeshesToLoad = new int[3, numLoads];
            numPriorityMeshesPendingLoad = new int[3];
        }        
        bool terminateEarly = false;

		// The loop always visits every entry. Wanted entries that are loaded add to the polygon
		// count, wanted ones not yet loaded are queued, and unwanted ones are unloaded, even after
		// the queue is full.
		for (int i=0; i<wantedMeshes.Length; i++)
		{
			if (wantedMeshes[i]) {
			    StreamObject streamObject = toc[i];
                if (streamObject.isLoaded) {
                    numPolysLoaded += streamObject.numPolys;
                } else {
                    // Once the queue is full, further wanted entries that are not loaded wait for
                    // a later frame.
                    if (terminateEarly) { continue; }

                    // Get priority level
                    int priorityLevel = 0;
                    if (!ignorePriorityAndLoadAll) {
                        priorityLevel = streamObject.priority;
                        // Level 0 skips the allowance test, and any level above 2 is treated as
                        // level 2.
                        if (priorityLevel > 0) {
                            // Clamp value, so we can ignore anything hyped above
                            priorityLevel = Mathf.Clamp(priorityLevel, 1, 2);

                            // Test if we have depleated our allowed amount
                            if ((((float)loadTest == 0.0f) && numPriorityMeshesPendingLoad[priorityLevel] < 1) ||
                                (((float)loadTest == 2.0f) && (priorityLevel == 1) && (numPriorityMeshesPendingLoad[priorityLevel] < 1)) ||
                                (((float)loadTest >= 3.0f) && numPriorityMeshesPendingLoad[priorityLevel] < numLoads)) 
                            {
                                
                            } else {
                                // Reached when the level's allowance is used up. A loadTest of 0
                                // admits one object per frame at each of levels 1 and 2. A value
                                // of 2 admits one at level 1 and none at level 2. Values of 3 or
                                // more admit up to numLoads per level. Any other value, such as 1,
                                // admits none above level 0.
                                continue;
                            }
                        }
                    }

                    // If mesh bounds are zero lets load them from the sector, because the bounds won't be
                    // set in a per object basis.
                    Bounds bounds = streamObject.bounds;
                    // A min exactly at the origin marks bounds that are not yet decoded. The
                    // result is stored back, so later frames skip this block.
                    if (bounds.min == Vector3.zero) {
                        bounds = sectors[streamObject.boundsSectorIdx].contentBounds;
                        int boundsXMin = (int)(streamObject.boundsXMinMax & 0x00FF);
                        int boundsXMax = (int)((streamObject.boundsXMinMax >> 8) & 0x00FF);
                        int boundsYMin = (int)(streamObject.boundsYMinMax & 0x00FF);
                        int boundsYMax = (int)((streamObject.boundsYMinMax >> 8) & 0x00FF);
                        int boundsZMin = (int)(streamObject.boundsZMinMax & 0x00FF);
                        int boundsZMax = (int)((streamObject.boundsZMinMax >> 8) & 0x00FF);

                        // Copied first because bounds.min is assigned before bounds.max is
                        // computed, and both formulas need the sector's original corners.
                        Vector3 oldMin = bounds.min;
                        Vector3 oldMax = bounds.max;

                        // Each byte picks a fraction of the sector's range. For a sector spanning
                        // x from 0 to 510, a byte of 128 gives 0 + 510 * 128 / 255 = 256.
                        bounds.min = new Vector3(
                            oldMin.x + ((oldMax.x - oldMin.x) * (float)boundsXMax) / 255.0f,
                            oldMin.y + ((oldMax.y - oldMin.y) * (float)boundsYMax) / 255.0f,
                            oldMin.z + ((oldMax.z - oldMin.z) * (float)boundsZMax) / 255.0f);

                        bounds.max = new Vector3(
                            oldMin.x + ((oldMax.x - oldMin.x) * (float)boundsXMin) / 255.0f,
                            oldMin.y + ((oldMax.y - oldMin.y) * (float)boundsYMin) / 255.0f,
                            oldMin.z + ((oldMax.z - oldMin.z) * (float)boundsZMin) / 255.0f);

                        streamObject.bounds = bounds;
                    }

                    // Wanted entries outside the current camera frustum are neither queued nor
                    // unloaded.
                    if (GeometryUtility.TestPlanesAABB(cameraPlanes, bounds) == false) { continue; }

			        if (ignorePriorityAndLoadAll) {
                        meshesToLoad[numMeshesPendingLoad] = i;
                        ++numMeshesPendingLoad;
                        // Filling all numLoads slots stops further queuing for this frame.
                        if (numMeshesPendingLoad >= numLoads) {
                            terminateEarly = true;
                        }
                    } else {
                        // The admission tests above keep levels 1 and 2 below numLoads, so only
                        // level 0 needs the early stop to stay inside its row.
                        priorityMeshesToLoad[priorityLevel, numPriorityMeshesPendingLoad[priorityLevel]] = i;
                        ++numPriorityMeshesPendingLoad[priorityLevel];

                        // High priority always loaded immediately for convenience
                        if (priorityLevel == 0 && numPriorityMeshesPendingLoad[0] >= numLoads) {
                            terminateEarly = true;
                        }
                    }
                }
			} else {
                UnloadObject(i);
			}
		}

        // Loads run after the scan. The pool is sized only to the wanted count, which is enough
        // only once unwanted meshes have gone back to the free list.
        if (ignorePriorityAndLoadAll)
        {
            for (int i = 0; i < numMeshesPendingLoad; ++i) {
                LoadObject(meshesToLoad[i]);
            }
        } else {
            int statMeshCount = 0;
            bool hardCap = false;
            // Levels load in the order 0, 1, 2. Only successful loads count toward the cap, and
            // reaching it skips all remaining levels.
            for (int i = 0; !hardCap && i < 3; ++i)
            {
                int limit = numPriorityMeshesPendingLoad[i];
                for (int j = 0; j < limit; ++j)
                {
                    if (LoadObject(priorityMeshesToLoad[i, j]))
                    {
                        if ((++statMeshCount) >= numLoads)
                        {
                            hardCap = true;
                            break;
                        }
                    }
                }
            }
        }

        // Updating debug stats
        stat_numLoaded.value = numObjectsLoaded;
        // For example, 1500 triangles shows as 2. The sum covers only objects that were loaded
        // before this frame's loads.
        stat_polyCount.value = (numPolysLoaded + 1023) / 1024;
    }

	// Update is called once per frame
	void Update () {
        // Update player/camera, get a new list of meshes to load, unload any extraneous
        if (UpdateCar()) {
            UpdateStream();
        }
	}

    #region Stream

    void OpenStream()
    {
        MemoryWarningHandler.UnloadUnusedAssets(); // Hack to clear out the memory usage from when the level editor loads all assets

        // Application.dataPath is opened as a zip archive, and the stream file is read from its
        // assets folder.
        ZipFile file = new ICSharpCode.SharpZipLib.Zip.ZipFile(Application.dataPath);
        stream = file.GetInputStream(file.GetEntry("assets/" + streamFile + StreamFileExtension));
        // Without a stream, toc stays empty and the other arrays stay null.
        if (stream == null) {
            return;
        }
        // The file holds the table of contents, then the sectors, then the smashable names. Mesh
        // data lies further on and is reached through absolute offsets.
        reader = new BinaryReader(stream);

        // Load up map sections
        int tableOfContentsCount = reader.ReadInt32();
        toc = new StreamObject[tableOfContentsCount];
        for (int i = 0; i < tableOfContentsCount; ++i) {
            StreamObject.Type type = (StreamObject.Type)reader.ReadByte();
            toc[i] = CreateStreamObjectFromType(type);
            toc[i].type = type;
            toc[i].Read(reader);
        }

        // Stream data
        int sectorCount = reader.ReadInt32();
        sectors = new Sector[sectorCount];
        gridWidth = 0;
        gridDepth = 0;
        for (int i = 0; i < sectorCount; ++i) {
            sectors[i] = new Sector();
            sectors[i].Read(reader);
            sectors[i].sectorIndex = i;

            // The grid size is the largest x and z plus one. If the highest cell is 7,3, the grid
            // is 8 by 4.
            if (sectors[i].x > gridWidth) { gridWidth = sectors[i].x; }
            if (sectors[i].z > gridDepth) { gridDepth = sectors[i].z; }
        }
        gridWidth += 1;
        gridDepth += 1;

        sectorGrid = new Sector[gridWidth, gridDepth];
        usedSectorCandidates = new bool[sectorCount];
        foreach(Sector sector in sectors)
        {
            // A second sector in the same cell logs an error and stops reading, leaving the
            // smashable names and pool indexes unset.
            if (sectorGrid[sector.x, sector.z] != null)
            {
                Debug.LogError(String.Format("ERROR: Duplicate sector index {0},{1}", sector.x, sector.z));
                return;
            }

            sectorGrid[sector.x, sector.z] = sector;
        }

        usedPoolIndexes = new ushort[tableOfContentsCount];

        ushort numSmashableNames = reader.ReadUInt16();
        smashableNames = new Smashable[numSmashableNames];
        for (int i = 0; i < numSmashableNames; ++i) {
            smashableNames[i] = new Smashable();
            // BinaryReader.ReadString reads a length-prefixed string.
            smashableNames[i].name = reader.ReadString();
        }

        // Mark every pool index as unused
        usedPoolIndexes = new ushort[tableOfContentsCount];
        // 65535 is the no-slot marker that UnloadObject_StreamMesh skips when it shifts slots.
        for (int i = 0; i < tableOfContentsCount; ++i)
        {
            usedPoolIndexes[i] = 65535;
        }
    }

    /// <summary>
    /// Maps the type byte to the matching StreamObject subclass. None or any unknown value is
    /// logged and gives null.
    /// </summary>
    private StreamObject CreateStreamObjectFromType (StreamObject.Type type) {
        switch (type) {
            case StreamObject.Type.Mesh:
                return new StreamMeshFileLookup();
            case StreamObject.Type.Smashable:
                return new StreamSmashableInstance();
            default:
                L.Log ("CreateStreamObjectFromType: Bad type: " + ((int)(byte)type));
                return null;
        }
    }

    
    #endregion

    #region Mesh unloading/loading

    /// <summary>
    /// Dispatches on type and marks the entry loaded only on success. Returns false for entries
    /// already loaded, for the None type and for loads that fail or are blocked, and UpdateStream
    /// counts only true results toward its cap.
    /// </summary>
    bool LoadObject(int objectIndex) {
        StreamObject streamObj = toc[objectIndex];
        if (streamObj.isLoaded) { return false; } // Mesh or object already loaded

        bool statSuccess = false;
        if (streamObj.type == StreamObject.Type.Mesh) {
            statSuccess = LoadObject_StreamMesh(objectIndex);
        } else if (streamObj.type == StreamObject.Type.Smashable) {
            statSuccess = LoadObject_Smashable(objectIndex);
        }

        if (statSuccess) {
            streamObj.isLoaded = true;
            ++numObjectsLoaded;
        }

        return statSuccess;
    }

	/// <summary>
	/// Takes a free CachedMesh, reads shared vertex data and then unique placement data through the
	/// open reader, and fills the mesh. UpdateStream must already have grown the pool, or the load
	/// is refused with an error.
	/// </summary>
	bool LoadObject_StreamMesh(int objectIndex)
	{
		// Get free mesh
		if (freeMeshes.Count == 0)
		{
			Debug.LogError("Unable to locate a valid cached mesh to stream object " + objectIndex);
			return false;
		}

        StreamMeshFileLookup streamObj = (StreamMeshFileLookup)toc[objectIndex];
		// Taking from the end avoids shifting the rest of the free list.
		CachedMesh newMesh = freeMeshes[freeMeshes.Count - 1];
		freeMeshes.RemoveAt(freeMeshes.Count - 1);
		
		// Update bitfield
		usedPoolIndexes[objectIndex] = (ushort)usedMeshes.Count;
		usedMeshes.Add(newMesh);
		
		// Create objects if needed
		if (newMesh.gameObject == null) {
			// Only the first use of a pooled entry creates its GameObject, renderer and filter;
			// reuses skip this. Names count the root's children, giving s_1, s_2 and so on.
			newMesh.gameObject = new GameObject("s_" + (streamRoot.transform.childCount + 1));
			newMesh.gameObject.transform.parent = streamRoot.transform;
			newMesh.mesh = new Mesh();
			newMesh.meshRenderer = newMesh.gameObject.AddComponent<MeshRenderer>();
			newMesh.meshFilter = newMesh.gameObject.AddComponent <MeshFilter>();
			newMesh.meshFilter.sharedMesh = newMesh.mesh;
		}

		// Build a new mesh using the unique/shared data
		// Create our vertex data
        reader.BaseStream.Seek(streamObj.sharedDataOffset, SeekOrigin.Begin);

		// Quickly load up the vertex data...
        int numVertices = reader.ReadInt32();
        // Each vertex has 8 floats of 4 bytes each (position, normal and UV), stored as three
        // separate blocks. With 100 vertices the buffer is 3200 bytes, normals start at byte 1200
        // and UVs at byte 2400.
        int bufferByteCount = numVertices * 4 * (3 + 3 + 2);
        byte[] buffer = reader.ReadBytes(bufferByteCount);

        Vector3[] vertices = new Vector3[numVertices];
        Vector3[] normals = new Vector3[numVertices];
        Vector2[] uv = new Vector2[numVertices];

        int bufferByteIndex = 0;
        for (int i = 0; i < numVertices; ++i)
        {
            vertices[i] = new Vector3();
            vertices[i].x = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
            vertices[i].y = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
            vertices[i].z = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
        }
        for (int i = 0; i < numVertices; ++i)
        {
            normals[i] = new Vector3();
            normals[i].x = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
            normals[i].y = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
            normals[i].z = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
        }
        for (int i = 0; i < numVertices; ++i)
        {
            uv[i] = new Vector2();
            uv[i].x = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
            uv[i].y = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
        }

        // Every read in this method still runs when loading is switched off, so the reader
        // position and the polygon count stay the same.
        if(!doUpdateButNoLoading)
        {
            // Clear removes the previous object's triangles before the new vertices are assigned,
            // so old indices are never checked against a vertex array of another length.
            newMesh.mesh.Clear();
            newMesh.mesh.vertices = vertices;
            newMesh.mesh.normals = normals;
            newMesh.mesh.uv = uv;
        }



		// Slow load sub submesh data
		int statTriangles = 0;
		int subMeshCount = reader.ReadInt32();
        if (!doUpdateButNoLoading)
        {
            newMesh.mesh.subMeshCount = subMeshCount;
            newMesh.materials = new Material[subMeshCount];
        }
		
		// Iterate each submesh
        for (int i = 0; i < subMeshCount; ++i)
        {
            // Indicies in this submesh
            int numIndices = reader.ReadInt32();
            // Indices are 16-bit, so a single submesh can address at most 65536 vertices.
            bufferByteCount = 2 * numIndices;

            // For a count of zero or less, an error is logged and no index data is read for that
            // submesh.
            if (bufferByteCount <= 0)
            {
                Debug.LogError("Invalid byte count on object " + objectIndex + " data block");
            } else {
                buffer = reader.ReadBytes(bufferByteCount);

                // Decode indicies (Unity requires ints)
                bufferByteIndex = 0;
                int[] indicies = new int[numIndices];
                statTriangles += numIndices;
                for (int j = 0; j < numIndices; ++j)
                {
                    indicies[j] = (int)BitConverter.ToUInt16(buffer, bufferByteIndex);
                    bufferByteIndex += 2;
                }

                // Material for this submesh
                int materialIndex = reader.ReadInt32();
                if (!doUpdateButNoLoading)
                {
                    // The material index selects from the WorldSplitter's unique materials.
                    newMesh.materials[i] = streamMaterials[materialIndex];
                    newMesh.mesh.SetTriangles(indicies, i);
                }
            }
        }
		
		// For example, 36 indices in total gives 12 triangles.
		streamObj.numPolys = (ushort)(statTriangles / 3);

		// Build everything together and cache it
        if (!doUpdateButNoLoading)
        {
            newMesh.mesh.RecalculateBounds();
            newMesh.meshRenderer.sharedMaterials = newMesh.materials;
        }

		
		// Critical, set object data
		reader.BaseStream.Seek((long)streamObj.uniqueDataOffset, SeekOrigin.Begin);
		
		// The unique data holds a type byte, the position, the rotation as x, y, z, w, the scale,
		// one skipped 32-bit value, the lightmap index and then the second UV set.
		reader.ReadByte(); // Type of object

		Vector3 positionVector = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		Quaternion quat = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		Vector3 scaleVector = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        reader.ReadInt32(); // Memory padding
        int index = reader.ReadInt32();
        if (!doUpdateButNoLoading)
        {
            newMesh.meshRenderer.lightmapIndex = index;
        }

        // Load UV2
        int uvCount = reader.ReadInt32();
        // uv is reused here for the second UV set, at 8 bytes per entry.
        uv = new Vector2[uvCount];
        bufferByteCount = uvCount * 4 * 2;
        buffer = reader.ReadBytes(bufferByteCount);

        bufferByteIndex = 0;
        for (int i = 0; i < uvCount; ++i)
        {
            uv[i] = new Vector2();
            uv[i].x = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
            uv[i].y = BitConverter.ToSingle(buffer, bufferByteIndex);
            bufferByteIndex += 4;
        }
        if (!doUpdateButNoLoading)
        {
            newMesh.mesh.uv2 = uv;
        }

		// These are world values. Since streamRoot sits at the origin with default rotation and
		// scale, they match the local ones.
		newMesh.gameObject.transform.position = positionVector;
		newMesh.gameObject.transform.rotation = quat;
		newMesh.gameObject.transform.localScale = scaleVector;

        return true;
	}

    /// <summary>
    /// Spawns a smashable's prefab at the position decoded from its sector. Spawning is refused
    /// while the entry waits for its offscreen timeout.
    /// </summary>
    bool LoadObject_Smashable(int objectIndex) {
        StreamSmashableInstance streamObj = (StreamSmashableInstance)toc[objectIndex];
        if (streamObj.respawnState == StreamSmashableInstance.ERespawnState.WAIT_FOR_OFFSCREEN_TIMEOUT) {
            return false;
        }

        // For example, a heading of 64 gives 64 / 256 * 360 = 90 degrees of yaw.
        Quaternion rotation = Quaternion.Euler(0, (streamObj.heading / 256.0f) * 360.0f, 0);
        Sector sector = sectors[streamObj.whichSector];
        Vector3 center = sector.contentBounds.center;
        Vector3 extents = sector.contentBounds.extents;

        // Height stays 0. x and z come from the 0 to 255 bytes and the sector's content range,
        // passed through MathUtil.ClampScale.
        Vector3 vector = Vector3.zero;
        vector.x = MathUtil.ClampScale(streamObj.sectorPosX, 0, 255, center.x - extents.x, center.x + extents.x);
        vector.z = MathUtil.ClampScale(streamObj.sectorPosZ, 0, 255, center.z - extents.z, center.z + extents.z);

        Smashable smashable = smashableNames[streamObj.which];

        // The prefab is loaded from Resources once per name and cached on the shared name entry
        // for later instances.
        if (!smashable.prefab) {            
            smashable.prefab = UnityEngine.Resources.Load("Dynamic/Smashables/" + smashable.name);
            if (!smashable.prefab) { L.LogError("Couldn't load smashable " + smashable.name); }
        }

        streamObj.spawnedObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(smashable.prefab, vector, rotation);
        SmashableScript smashableScript = streamObj.spawnedObject.GetComponentInChildren<SmashableScript>();

        // Assign persistent effect tracker if valid
        if (smashableScript) {
            // The spawned script and the table entry share one tracker, so UnloadObject_Smashable
            // can reach persistent effects after the spawned object is gone.
            var tracker = new SmashableScript.PersistentEffectTracker();
            smashableScript.persistentEffectTracker = tracker;
            streamObj.persistentEffectTracker = tracker;
        }

        return true;
    }

    /// <summary>
    /// Returns true only when the entry was loaded and is now unloaded, which keeps
    /// numObjectsLoaded in step with LoadObject.
    /// </summary>
    bool UnloadObject(int objectIndex) {
        StreamObject streamObj = toc[objectIndex];

        if (streamObj.type == StreamObject.Type.Mesh) {
            if (!streamObj.isLoaded)
                return false;

            UnloadObject_StreamMesh(objectIndex);

        } else if (streamObj.type == StreamObject.Type.Smashable) {
            StreamSmashableInstance typedObj = (StreamSmashableInstance)streamObj;

            // Smashables can't be unloaded on demand, because the script state must be preserved
            if (!streamObj.isLoaded) {
                // Ready to respawn
                if (Time.time - typedObj.destroyedTime > 5.0f) {
                    // The timer is checked only while the entry is unwanted, because only unwanted
                    // entries reach UnloadObject. For example, with a destroyedTime of 10, the
                    // entry stays blocked until an unwanted frame after 15 seconds resets it, and
                    // it is not reset while it remains in view.
                    typedObj.respawnState = StreamSmashableInstance.ERespawnState.SPAWN_WHEN_READY;
                }

                return false;
            }

            UnloadObject_Smashable(objectIndex);
            // Set after every unload, whether or not the object was smashed. destroyedTime changes
            // only when the spawned object was already gone.
            typedObj.respawnState = StreamSmashableInstance.ERespawnState.WAIT_FOR_OFFSCREEN_TIMEOUT;
        }

        streamObj.isLoaded = false;
        --numObjectsLoaded;

        return true;
    }

    /// <summary>
    /// Moves the entry's cached mesh from the used list back to the free list.
    /// </summary>
    void UnloadObject_StreamMesh(int objectIndex) {
        ushort usedIndex = usedPoolIndexes[objectIndex];
        CachedMesh cachedMesh = usedMeshes[usedIndex];

        // Add mesh to free list
        freeMeshes.Add(cachedMesh);
        // RemoveAt shifts later used meshes down by one, so every recorded slot above the removed
        // one is decremented. For example, with slots 0, 1 and 2 for entries 7, 9 and 3, unloading
        // entry 9 removes slot 1, and entry 3 moves from 2 to 1.
        usedMeshes.RemoveAt(usedIndex);

        // Update bitfield
        usedPoolIndexes[objectIndex] = 65535;
        // The entry's own slot is already 65535, so this loop leaves it alone.
        for (int i = 0; i < usedPoolIndexes.Length; ++i)
        {
            if (usedPoolIndexes[i] != 65535)
            {
                if (usedPoolIndexes[i] >= usedIndex)
                {
                    --usedPoolIndexes[i];
                }
            }
        }
    }

    void UnloadObject_Smashable(int objectIndex) {
        StreamSmashableInstance streamObj = (StreamSmashableInstance)toc[objectIndex];
   
        // We want the smashable script to have more control over the unloading process, so
        // we first leave it in control as if the script destroyed this process, then let
        // our worldstreamer generate a targetdestroyer clone later
        if (streamObj.spawnedObject) {
            UnityEngine.Object.Destroy(streamObj.spawnedObject);
        } else {
            // Reached when spawnedObject tests false because Unity has already destroyed it. Only
            // this path records destroyedTime and clears the tracked effects.
            streamObj.destroyedTime = Time.time;

            // Destroy associated clone if we have a persistent target
            var effectTracker = streamObj.persistentEffectTracker;
            if (effectTracker != null) {
                if (effectTracker.persistentObject) {
                    UnityEngine.Object.Destroy(effectTracker.persistentObject);
                }

                if (effectTracker.destroyAfterTimeScript) {
                    // Clears the effect that this script is set to spawn when it is done.
                    effectTracker.destroyAfterTimeScript.effectToSpawnWhenDone = null;
                }
            }
        }

        // The tracker link is dropped in both branches, and the next spawn creates a new one.
        streamObj.persistentEffectTracker = null;
    }
    #endregion

    #region Sector detection
    private int FindCurrentSector () {
        return -1;
    }

    private List<int> FindCurrentSectors(List<int> previousSectors) {
        if (useCameraCulling) {
            return FindCurrentSectors_Cam(previousSectors);
        } else {
            return FindCurrentSectors_Pos();
        }
    }

    private List<int> FindCurrentSectors_Pos() {
        return new List<int>();
    }

    /// <summary>
    /// Starts from last frame's sectors and spreads two rings out through the grid, keeping only
    /// sectors whose bounds meet the camera frustum. With no previous sectors it scans every sector
    /// instead.
    /// </summary>
    private List<int> FindCurrentSectors_Cam(List<int> previousSectors) {
        if (previousSectors == null || previousSectors.Count == 0) {
            return FindCurrentSectors_Cam();
        }

        // Performs a breadth-first check for the sectors
        FollowCamera followCamera = GameManagerScript.get().gameCamera;
        // Until the follow camera has updated once, an empty list is returned, which makes the
        // next frame fall back to the full scan.
        if (followCamera && !followCamera.didOneUpdate) { return new List<int>(); }        
        Camera camera = GameManagerScript.get().Camera;
        if (camera) {
            cameraPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
        } else {
            Debug.LogWarning("WorldStreamer was unable to locate a valid camera for sector testing");
            return null;
	    }


        Array.Clear(usedSectorCandidates, 0, usedSectorCandidates.Length);

        List<int> candidateSectors = new List<int>();
        foreach (int i in previousSectors) {
            candidateSectors.Add(i);
        }

        List<int> viableSectors = new List<int>();

        int candidateStart = 0;
        int candidateEnd = 0;
        // The first pass expands the seed sectors and the second expands the sectors the first
        // pass added. A single seed at cell 2,3 reaches cells 1 to 3 by 2 to 4 in the first pass,
        // and 0 to 4 by 1 to 5 in the second.
        for (int iter = 0; iter < 2; ++iter) {
            candidateStart = candidateEnd;
            candidateEnd = candidateSectors.Count;

            for (int i = candidateStart; i < candidateEnd; ++i) {
                int v = candidateSectors[i];

                Sector sector = sectors[v];

                for (int j = 0; j < 9; ++j) {
                    int x = sector.x + NeighborOffsets[j, 0];
                    int z = sector.z + NeighborOffsets[j, 1];

                    // Skip invalid candidates
                    if (x < 0 || x >= this.gridWidth) { continue; }
                    if (z < 0 || z >= this.gridDepth) { continue; }
                    // Cells with no sector hold null.
                    if (sectorGrid[x, z] == null) { continue; }

                    int sectorIndex = sectorGrid[x, z].sectorIndex;
                    if (usedSectorCandidates[sectorIndex]) { continue; }

                    candidateSectors.Add(sectorIndex);
                    // Every new neighbour is expanded in the next pass whether or not it is
                    // visible, so the search can cross sectors outside the frustum.
                    usedSectorCandidates[sectorIndex] = true;

                    // Only sectors inside the frustum are returned, and these seed the next
                    // frame's search.
                    if (GeometryUtility.TestPlanesAABB(cameraPlanes, sectors[sectorIndex].contentBounds)) {
                        viableSectors.Add(sectorIndex);
                    }
                }
            }
        }

        return viableSectors;
    }

    /// <summary>
    /// Full scan that tests every sector's content bounds against the camera frustum. Returns null
    /// with a warning when no camera is found.
    /// </summary>
    private List<int> FindCurrentSectors_Cam() {
        FollowCamera followCamera = GameManagerScript.get().gameCamera;
        if (followCamera && !followCamera.didOneUpdate) { return new List<int>(); }
        Camera camera = GameManagerScript.get().Camera;
        if (camera) {
            cameraPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
        } else {
            Debug.LogWarning("WorldStreamer was unable to locate a valid camera for sector testing");
            return null;
        }

        List<int> sectorIndices = new List<int>();
        for (int i = 0; i < sectors.Length; ++i) {
            if (GeometryUtility.TestPlanesAABB(cameraPlanes, sectors[i].contentBounds)) {
                sectorIndices.Add(i);
            }
        }

        return sectorIndices;
    }

    #endregion

    #region Misc & Debug

    /// <summary>
    /// Call to deactivate this level when we're switching to a different game level.
    /// </summary>
    public void UnloadAllAndDisable()
    {
        // Unloading every entry first moves all used cached meshes to the free list, so the loop
        // below reaches every pooled mesh.
        for (int i = 0; i < toc.Length; ++i) {
            UnloadObject(i);
        }

        for (int i = 0; i < freeMeshes.Count; ++i) {
            UnityEngine.Object.Destroy(freeMeshes[i].mesh);
            UnityEngine.Object.Destroy(freeMeshes[i].gameObject);
        }

        // A disabled component gets no Update calls, so streaming stops here.
        enabled = false;
    }

    #endregion
}
