/*
 * Keeps one occlusion record per column of a square chunk grid and recomputes which columns the
 * camera can see with a breadth-first fill outward from the camera's column. Init must run before
 * RefreshCulling, because it sizes occlusionData and the neighbour offsets from VoxelManager's
 * compressed data. RefreshCulling runs the search and then notifies registered occludables. The
 * search resets every record, sets the range flags, and marks visible the camera's column plus
 * each column the fill reaches that is in range and inside the frustum. The CheckFor and
 * MarkAllChunksAsHidden methods compare those records with caller-owned bool arrays, resize the
 * arrays to the grid, and report which columns to load, unload, show or hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VoxelChunkOcclusionManager : MonoBehaviour
{
    /// <summary>
    /// Indexed row-major with chunksPerRow entries per row, so index + chunksPerRow is the next row
    /// and index + 1 the next column. It is null until Init, which every CheckFor and MarkAll
    /// method treats as no change.
    /// </summary>
    [NonSerialized]
    public ChunkOcclusionData[] occlusionData;

    private int chunksPerRow;

    /// <summary>
    /// Index offsets to the four neighbouring columns, set in Init. With 10 per row, index 23 has
    /// neighbours 33, 13, 24 and 22. Row steps need a 0..Length bounds check and column steps a
    /// modulo check, since +1 from the last column lands on the next row.
    /// </summary>
    private int FORWARD_INDICES;
    private int BACK_INDICES;
    private int RIGHT_INDICES;
    private int LEFT_INDICES;

    /// <summary>
    /// Half extents of a whole column, used both for the frustum test and in
    /// GetValidSearchDirections.
    /// </summary>
    private Vector3 chunkHalfSize;
    public static VoxelChunkOcclusionManager instance;

    /// <summary>
    /// Becomes true only once Init has filled occlusionData and the offsets.
    /// </summary>
    [NonSerialized]
    public bool hasInit = false;

    public void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        // The grid is taken as square: xNum sets the row length, and its square sets the column
        // count.
        chunksPerRow = VoxelManager.instance.compressedVoxData.xNum;
        // Each column is 30 units wide and yNum chunks of 30 tall, so the half size is (15,
        // yNum*15, 15); for example, yNum 8 gives (15, 120, 15).
        chunkHalfSize =
            new Vector3(
            30f, 
            VoxelManager.instance.compressedVoxData.yNum * 30, 
            30f) * 0.5f;
        occlusionData = new ChunkOcclusionData[chunksPerRow * chunksPerRow];
        for(int i = 0;i<occlusionData.Length;i++)
        {
            // Elements are written in place because occlusionData holds structs. Every other field
            // stays at its default false until the first search.
            occlusionData[i].chunkCenter = VoxelManager.ConvertColumnArrayIndexToCenterWorldPos(i);
        }
        FORWARD_INDICES = chunksPerRow;
        BACK_INDICES = -chunksPerRow;
        RIGHT_INDICES = 1;
        LEFT_INDICES = -1;

        hasInit = true;
    }

    /// <summary>
    /// Results of the last search for one column. isVisible comes from the fill, and the three
    /// range flags come from comparing the squared distance to chunkCenter with each squared range.
    /// </summary>
    public struct ChunkOcclusionData
    {
        public Vector3 chunkCenter;
        public bool isVisible;
        public bool inVisibleRangeOfPlayer;
        public bool inAudibleRangeOfPlayer;
        public bool inCollidersRangeOfPlayer;
    }

    /// <summary>
    /// Ranges in world units. They are squared before use, so a negative value behaves like its
    /// positive counterpart.
    /// </summary>
    public float cameraRange = 244;
    public float audioRange = 50; // 50m
    public float collidersRange = 50; // 50m

    #region Quick Access Functions

    /// <summary>
    /// Returns whether or not the given chunk is visible.
    /// </summary>
    /// <param name="chunkID"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool GetChunkVisibilityFromID(int chunkID)
    {
        // An ID whose converted index falls outside the array reads as not visible rather than
        // throwing.
        int columnArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(chunkID);
        if (columnArrayIndex < 0 || columnArrayIndex >= occlusionData.Length)
        {
            return false;
        }
        return occlusionData[columnArrayIndex].isVisible;
    }
    /// <summary>
    /// Returns whether or not the given chunk is visible.
    /// </summary>
    /// <param name="chunkIndex"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool GetChunkVisibilityFromIndex(int chunkIndex)
    {
        // Same bounds rule as the ID version, without the conversion.
        if (chunkIndex < 0 || chunkIndex >= occlusionData.Length)
        {
            return false;
        }
        return occlusionData[chunkIndex].isVisible;
    }

    /// <summary>
    /// This variant takes no camera position and reuses inVisibleRangeOfPlayer from the last
    /// search, so it reflects only RefreshCulling's result. Both arrays are passed by ref, so a
    /// resize replaces the caller's array; they must not be null, since Length is read first.
    /// Returns whether any in-range flag changed. isVisibleChanged also becomes true when any
    /// stored visibility differs from isVisible.
    /// </summary>
    public bool CheckForSimpleChunkChanges(ref bool[] currentChunksInRange, ref bool[] currentChunkVisibility, out bool isVisibleChanged)
    {
        if (occlusionData == null)
        {
            isVisibleChanged = false;
            return false;
        }

        if (currentChunksInRange.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunksInRange, occlusionData.Length);
        }

        if (currentChunkVisibility.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunkVisibility, occlusionData.Length);
            // A freshly sized visibility array is filled with true, old entries included, so every
            // column counts as shown. That call then reports a visibility change for each column
            // that isn't visible.
            Array.Fill(currentChunkVisibility, true);
        }

        bool changedInRange = false;
        bool isInRange = true;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            isInRange = occlusionData[i].inVisibleRangeOfPlayer;

            // The flag accumulates across the whole array, so one differing column makes the
            // result true.
            changedInRange = changedInRange || (currentChunksInRange[i] != isInRange);
            currentChunksInRange[i] = isInRange;
        }

        isVisibleChanged = changedInRange;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            isInRange = occlusionData[i].isVisible;
            isVisibleChanged = isVisibleChanged || (currentChunkVisibility[i] != isInRange);
            // Stored visibility is true only for columns both in range and visible.
            currentChunkVisibility[i] = currentChunksInRange[i] && occlusionData[i].isVisible;
        }

        return changedInRange;
    }

    /// <summary>
    /// Returns whether or not the chunk range was changed and sets out params with bools corresponding to changes that should be made for each chunk for each index.
    /// </summary>
    public bool CheckForChunkChanges(ref bool[] currentChunksInRange, ref bool[] chunksToUnload, ref bool[] chunksToLoad, ref bool[] currentChunkVisibility, ref bool[] chunksToShow, ref bool[] chunksToHide, out bool isVisibleChanged, Vector3 camPosition, float range)
    {
        if (occlusionData == null)
        {
            isVisibleChanged = false;
            return false;
        }

        // Arrays must not be null. Each one of the wrong length is resized through its ref;
        // Array.Resize keeps the leading entries and zeroes the new ones, so the caller must keep
        // using the references handed back.
        if (currentChunksInRange.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunksInRange, occlusionData.Length);
        }

        if (chunksToUnload.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToUnload, occlusionData.Length);
        }

        if (chunksToLoad.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToLoad, occlusionData.Length);
        }

        if (currentChunkVisibility.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunkVisibility, occlusionData.Length);
            // New visibility entries start true, so the first call after a resize emits a hide for
            // every in-range occluded column and no show for visible ones, treating all of them as
            // already shown.
            for(int i = 0;i<occlusionData.Length;i++)
            {
                currentChunkVisibility[i] = true;
            }
        }

        if (chunksToShow.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToShow, occlusionData.Length);
        }

        if (chunksToHide.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToHide, occlusionData.Length);
        }

        bool isInRange = false;
        float sqrRange = range * range;
        bool changedInRange = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            // A column is in range when its squared distance to the column center is strictly
            // below range squared; with range 50, 2499 is in and 2500 is out.
            isInRange = WELVEREL_Utils.SqrDistanceNoY(camPosition, occlusionData[i].chunkCenter) < sqrRange;

            // Load and unload are edges of the in-range flag: only a column entering range loads
            // and only one leaving it unloads. Columns that stay in or out get false in both.
            chunksToLoad[i] = !currentChunksInRange[i] && isInRange;
            chunksToUnload[i] = currentChunksInRange[i] && !isInRange;

            changedInRange = changedInRange || chunksToLoad[i] || chunksToUnload[i];
            currentChunksInRange[i] = isInRange;
        }

        isVisibleChanged = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            // Show covers in-range columns that were hidden and are now visible. Hide covers
            // in-range occluded columns that were shown, or all of them whenever any column
            // entered or left range, so a newly loaded occluded column also gets a hide. Columns
            // leaving range get neither, since the unload covers them.
            chunksToShow[i] = currentChunksInRange[i] && !currentChunkVisibility[i] && occlusionData[i].isVisible;
            chunksToHide[i] = currentChunksInRange[i] && !occlusionData[i].isVisible && (changedInRange || currentChunkVisibility[i]);

            // A column coming back into range starts with stored visibility false, so it gets a
            // show on that call if it is visible.
            currentChunkVisibility[i] = currentChunksInRange[i] && occlusionData[i].isVisible;

            isVisibleChanged = isVisibleChanged || chunksToShow[i] || chunksToHide[i];
        }

        return changedInRange;
    }

    /// <summary>
    /// Same as the full overload without load and unload outputs. changedInRange is still true when
    /// any column entered or left range.
    /// </summary>
    public bool CheckForChunkChanges(ref bool[] currentChunksInRange, ref bool[] currentChunkVisibility, ref bool[] chunksToShow, ref bool[] chunksToHide, out bool isVisibleChanged, Vector3 camPosition, float range)
    {
        if (occlusionData == null)
        {
            isVisibleChanged = false;
            return false;
        }

        if (currentChunksInRange.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunksInRange, occlusionData.Length);
        }

        if (currentChunkVisibility.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunkVisibility, occlusionData.Length);
            for (int i = 0; i < occlusionData.Length; i++)
            {
                currentChunkVisibility[i] = true;
            }
        }

        if (chunksToShow.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToShow, occlusionData.Length);
        }

        if (chunksToHide.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToHide, occlusionData.Length);
        }

        bool isInRange = false;
        float sqrRange = range * range;
        bool changedInRange = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            isInRange = WELVEREL_Utils.SqrDistanceNoY(camPosition, occlusionData[i].chunkCenter) < sqrRange;

            // The two terms together amount to the old and new in-range flags differing.
            changedInRange = changedInRange || (!currentChunksInRange[i] && isInRange) || (currentChunksInRange[i] && !isInRange);
            currentChunksInRange[i] = isInRange;
        }

        isVisibleChanged = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            chunksToShow[i] = currentChunksInRange[i] && !currentChunkVisibility[i] && occlusionData[i].isVisible;
            chunksToHide[i] = currentChunksInRange[i] && !occlusionData[i].isVisible && (changedInRange || currentChunkVisibility[i]);

            currentChunkVisibility[i] = currentChunksInRange[i] && occlusionData[i].isVisible;

            isVisibleChanged = isVisibleChanged || chunksToShow[i] || chunksToHide[i];
        }

        return changedInRange;
    }

    /// <summary>
    /// Range-only overload: tracks load and unload edges and leaves visibility untouched.
    /// </summary>
    public bool CheckForChunkChanges(ref bool[] currentChunksInRange, ref bool[] chunksToUnload, ref bool[] chunksToLoad, Vector3 camPosition, float range)
    {
        if (occlusionData == null)
        {
            return false;
        }

        if (currentChunksInRange.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunksInRange, occlusionData.Length);
        }

        if (chunksToUnload.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToUnload, occlusionData.Length);
        }

        if (chunksToLoad.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToLoad, occlusionData.Length);
        }

        bool isInRange = false;
        float sqrRange = range * range;
        bool changedInRange = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            // Same strict squared-range test as the other overloads.
            isInRange = WELVEREL_Utils.SqrDistanceNoY(camPosition, occlusionData[i].chunkCenter) < sqrRange;

            chunksToLoad[i] = !currentChunksInRange[i] && isInRange;
            chunksToUnload[i] = currentChunksInRange[i] && !isInRange;

            changedInRange = changedInRange || chunksToLoad[i] || chunksToUnload[i];
            currentChunksInRange[i] = isInRange;
        }
        return changedInRange;
    }

    /// <summary>
    /// Produces the state of nothing being in range: every in-range column is flagged for unload
    /// and every shown column for hide, with nothing to load or show. Returns true when anything
    /// was flagged for unload or hide.
    /// </summary>
    public bool MarkAllChunksAsHidden(ref bool[] currentChunksInRange, ref bool[] chunksToUnload, ref bool[] chunksToLoad, ref bool[] currentChunkVisibility, ref bool[] chunksToShow, ref bool[] chunksToHide, Vector3 camPosition, float range)
    {
        if (occlusionData == null)
        {
            return false;
        }

        if (currentChunksInRange.Length != occlusionData.Length)
{
            Array.Resize(ref currentChunksInRange, occlusionData.Length);
        }

        if (chunksToUnload.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToUnload, occlusionData.Length);
        }

        if (chunksToLoad.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToLoad, occlusionData.Length);
        }

        if (currentChunkVisibility.Length != occlusionData.Length)
        {
            // Unlike the check methods, a resized visibility array is not filled, so new entries
            // start false and produce no hide.
            Array.Resize(ref currentChunkVisibility, occlusionData.Length);
        }

        if (chunksToShow.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToShow, occlusionData.Length);
        }

        if (chunksToHide.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToHide, occlusionData.Length);
        }

        bool changedInRange = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            chunksToLoad[i] = false;
            // The unload flag copies the old in-range state, so only columns that were in range
            // get unloaded.
            chunksToUnload[i] = currentChunksInRange[i];
            currentChunksInRange[i] = false;

            changedInRange = changedInRange || chunksToUnload[i];
        }

        // Both branches write the same arrays. The else branch also folds the hides into the
        // return value, so the result is true when any column is unloaded or hidden.
        if(changedInRange)
        {
            for(int i = 0;i<occlusionData.Length;i++)
            {
                chunksToShow[i] = false;
                chunksToHide[i] = currentChunkVisibility[i];
                currentChunkVisibility[i] = false;
            }
        }
        else
        {
            for (int i = 0; i < occlusionData.Length; i++)
            {
                chunksToShow[i] = false;
                chunksToHide[i] = currentChunkVisibility[i];
                currentChunkVisibility[i] = false;

                changedInRange = changedInRange || chunksToHide[i];
            }
        }


        return changedInRange;
    }

    /// <summary>
    /// Range-only version: flags every in-range column for unload, clears the in-range array and
    /// returns whether any were flagged.
    /// </summary>
    public bool MarkAllChunksAsHidden(ref bool[] currentChunksInRange, ref bool[] chunksToUnload, ref bool[] chunksToLoad, Vector3 camPosition, float range)
    {
        if (occlusionData == null)
        {
            return false;
        }

        if (currentChunksInRange.Length != occlusionData.Length)
        {
            Array.Resize(ref currentChunksInRange, occlusionData.Length);
        }

        if (chunksToUnload.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToUnload, occlusionData.Length);
        }

        if (chunksToLoad.Length != occlusionData.Length)
        {
            Array.Resize(ref chunksToLoad, occlusionData.Length);
        }

        bool changedInRange = false;
        for (int i = 0; i < occlusionData.Length; i++)
        {
            chunksToLoad[i] = false;
            chunksToUnload[i] = currentChunksInRange[i];
            currentChunksInRange[i] = false;

            changedInRange = changedInRange || chunksToUnload[i];
        }
        return changedInRange;
    }


    #endregion
    /// <summary>
    /// Order matters: occludables read occlusionData, so they are notified only after the search
    /// has rewritten it. Init must have run first, since the search indexes occlusionData directly.
    /// Occludables are notified even when the search returns early because the camera is outside
    /// the grid.
    /// </summary>
    public void RefreshCulling()
    {
        RunFrustrumAndOcclusionCullingSearch();
        UpdateOccludables();
    }

    #region Subscriptions Management

    //Stores all objects that subscribe for occlusion updates
    [NonSerialized]
    public List<IVoxelChunkOccludable> subscribedOccludables = new List<IVoxelChunkOccludable>();

    /// <summary>
    /// Register for updates related to the occlusion status for various special game objects. Can be used for immediate visibility changes or immediately disabling/enabling sound sources.
    /// </summary>
    /// <param name="occludable"></param>
    public void RegisterOccludable(IVoxelChunkOccludable occludable)
    {
        // There is no duplicate check, so an occludable added twice has UpdateOcclusion called
        // twice per refresh.
        subscribedOccludables.Add(occludable);
    }

    /// <summary>
    /// Call after a culling pass to immediately update special Unity game objects (moving voxels, night lights, etc) that need immediate action instead of going through VoxelChunkManager.
    /// This a much more efficient practice(faster and more memory efficient), but means less control for chunk management and culling. 
    /// The alternative is keeping track of every chunk that needs changes via regular List<T> collections and on the Update call, check all those lists to update visibility and create/destroy objects as needed.
    /// </summary>
    private void UpdateOccludables()
    {
        // Calls run in registration order. Count is read on each pass, so an occludable registered
        // during the loop is also called in this pass.
        for(int i = 0;i<subscribedOccludables.Count;i++)
        {
            subscribedOccludables[i].UpdateOcclusion();
        }
    }

    #endregion

    #region Search State

    /// <summary>
    /// searchQueue and visitingSideQueue are always enqueued and dequeued together, so the nth
    /// index pairs with the nth entry side. Touching one without the other would misalign every
    /// later pair.
    /// </summary>
    private Queue<int> searchQueue = new Queue<int>();
    private Queue<VisitingSide> visitingSideQueue = new Queue<VisitingSide>();
    /// <summary>
    /// Maps a column index to the entry sides already processed for it, so a column is expanded at
    /// most once per side, four times per search.
    /// </summary>
    private Dictionary<int, VisitingSide> visitedChunks = new Dictionary<int, VisitingSide>();

    //The side of a chunk that the search entered from
    private enum VisitingSide
    {
        /// <summary>
        /// Each value is a distinct bit, so sides combine with | and are tested with HasFlag. None
        /// is zero and only seeds a new visitedChunks entry.
        /// </summary>
        None = 0,
        Front = 2,
        Back = 4,
        Right = 8,
        Left = 16,
    }

    #endregion

    /// <summary>
    /// Determine which chunks are in range of the player and should be visible to the camera.
    /// </summary>
    private void RunFrustrumAndOcclusionCullingSearch()
    {
        // All three collections are reused between calls, so they are emptied first.
        searchQueue.Clear();
        visitingSideQueue.Clear();
        visitedChunks.Clear();

        Vector3 cameraPosition = Player.instance.cam.transform.position;
        Vector4 pos0, pos1, pos2, pos3;

        float chunkDistance = 0;

        // Squared so they compare directly with the squared distances below; cameraRange 244
        // becomes 59536.
        float visibleRange = cameraRange * cameraRange;
        float audioRange = this.audioRange * this.audioRange;
        float colliderRange = collidersRange * collidersRange;

        //Get frustrum planes from camera to check chunks bounds against
        WELVEREL_Utils.GetFrustrumPlanes(Player.instance.cam, out pos0, out pos1, out pos2, out pos3);

        #region Reset Chunks And Abort

        //Reset chunks
        for (int i = 0; i < occlusionData.Length; i++)
        {
            // Every column is reset to not visible and gets fresh range flags before the fill, so
            // only the columns the fill reaches end up visible.
            occlusionData[i].isVisible = false;

            chunkDistance = WELVEREL_Utils.SqrDistanceNoY(cameraPosition, occlusionData[i].chunkCenter);
            occlusionData[i].inVisibleRangeOfPlayer = chunkDistance < visibleRange;
            occlusionData[i].inAudibleRangeOfPlayer = chunkDistance < audioRange;
            occlusionData[i].inCollidersRangeOfPlayer = chunkDistance < colliderRange;
        }

        //Setup variables for the search
        bool canMoveForward = true;
        bool canMoveBack = true;
        bool canMoveRight = true;
        bool canMoveLeft = true;

        bool canMoveForwardRight = true;
        bool canMoveForwardLeft = true;
        bool canMoveBackRight = true;
        bool canMoveBackLeft = true;

        int startingChunkID = VoxelManager.GetChunkId(cameraPosition);
        int startingChunkArrayIndex = VoxelManager.ConvertChunkIdToColumnArrayIndex(startingChunkID);
        // If the camera is outside the grid, the method logs and aborts, leaving every column not
        // visible.
        if (startingChunkArrayIndex < 0 || startingChunkArrayIndex >= occlusionData.Length)
        {
            Debug.LogError("STARTING CHUNK ID FROM CAMERA BOUNDS WAS NEGATIVE OR OUT OF BOUNDS OF CHUNK OCCLUSION DATA ARRAY.");
            Debug.LogError("CHUNK ID: " + startingChunkID);
            Debug.LogError("CHUNK ARRAY INDEX: " + startingChunkArrayIndex);
            Debug.LogError("Camera Position: " + cameraPosition);
            return;
        }
        #endregion



        #region Init

        // The camera's column is visible unconditionally, skipping the range and frustum tests. It
        // is recorded as entered from all four sides, so no queued visit can expand it again.
        occlusionData[startingChunkArrayIndex].isVisible = true;

        visitedChunks.Add(startingChunkArrayIndex, VisitingSide.Front | VisitingSide.Back | VisitingSide.Right | VisitingSide.Left);
        //IMPORTANT NOTE: While the INDICES const variables are defined for forward, back, right left, how to move in terms of indices is not what you think.
        //You would think it's simply move forward, back, right, left relative to your search that you like to do (such as BFS), however in practice,
        //moving forward = moving across (x axis) in our voxel world, moving right = moving forward (z axis). 

        //The search assumes that, when checking state attributes such as canMoveForward, that this means moving in the z axis in the voxel world;
        //However, the code for moving from one node to another moved in X axis (aka forward) in the voxel world, so need to add last indices for proper X axis indexing.
        if (startingChunkArrayIndex + FORWARD_INDICES < occlusionData.Length)
        {
            // Each neighbour is queued with the side it is entered from, the opposite of the step:
            // a +row step enters from Back, -row from Front, +1 from Left and -1 from Right.
            searchQueue.Enqueue(startingChunkArrayIndex + FORWARD_INDICES);
            visitingSideQueue.Enqueue(VisitingSide.Back);
        }
        if (startingChunkArrayIndex + BACK_INDICES >= 0)
        {
            searchQueue.Enqueue(startingChunkArrayIndex + BACK_INDICES);
            visitingSideQueue.Enqueue(VisitingSide.Front);
        }

        // Column steps are bounded by the index modulo the row length. With 10 per row, index 19
        // gives 19 % 10 + 1 = 10, so no right step wraps it onto index 20 in the next row.
        if (startingChunkArrayIndex % chunksPerRow + RIGHT_INDICES < chunksPerRow)
        {
            searchQueue.Enqueue(startingChunkArrayIndex + RIGHT_INDICES);
            visitingSideQueue.Enqueue(VisitingSide.Left);
        }
        if (startingChunkArrayIndex % chunksPerRow + LEFT_INDICES >= 0)
        {
            searchQueue.Enqueue(startingChunkArrayIndex + LEFT_INDICES);
            visitingSideQueue.Enqueue(VisitingSide.Right);
        }

        #endregion

        #region Search Loop
        int currentNodeIndex;
        VisitingSide currentSide;
        Voxels.Occlusion.OcclusionChunkInfo currentChunk;

        // The loop terminates because each pair of column and side is expanded at most once, so
        // each column enqueues neighbours at most four times.
        while (searchQueue.Count > 0)
        {
            currentNodeIndex = searchQueue.Dequeue();
            currentSide = visitingSideQueue.Dequeue();

            // A pair is marked visited before the visibility test, so a column out of range or
            // outside the frustum is not retested from that side, and the fill stops there.
            if (!visitedChunks.ContainsKey(currentNodeIndex) || !visitedChunks[currentNodeIndex].HasFlag(currentSide))
            {
                if (!visitedChunks.ContainsKey(currentNodeIndex))
                {
                    visitedChunks.Add(currentNodeIndex, VisitingSide.None);
                }
                visitedChunks[currentNodeIndex] |= currentSide;

                //Bound volume of the chunk. 
                if (occlusionData[currentNodeIndex].inVisibleRangeOfPlayer && WELVEREL_Utils.VisibleInFrustrum(pos0, pos1, pos2, pos3, occlusionData[currentNodeIndex].chunkCenter, chunkHalfSize))
                {
                    // Only columns passing both tests become visible and pass the fill on. The
                    // direction flags are computed from this column's box relative to the camera.
                    occlusionData[currentNodeIndex].isVisible = true;

                    //Get directions we should search
                    GetValidSearchDirections(cameraPosition, occlusionData[currentNodeIndex].chunkCenter, chunkHalfSize, out canMoveForward, out canMoveBack,
                        out canMoveRight, out canMoveLeft, out canMoveForwardRight, out canMoveForwardLeft, out canMoveBackRight, out canMoveBackLeft);

                    //Occlusion check
                    currentChunk = VoxelManager.instance.compressedVoxData.CheckFilledFlag(VoxelManager.ConvertColumnArrayIndexToChunkId(currentNodeIndex));
                    //Enqueue search in certain directions depending on our current entry side and valid search directions
                    switch (currentSide)
                    {
                        // From each entry side the fill may leave through the other three sides,
                        // never back out the entry side. Leaving needs both the direction flag and
                        // currentChunk's connectivity flag for that pair of sides. The same flag
                        // serves both orders; for example, frontToRight is used for Front to Right
                        // and for Right to Front.
                        case VisitingSide.Front: //We are searching FORWARD (x axis)
                            if (canMoveBack && currentChunk.frontToBack)
                            {
                                //Check if current index will be out of bounds
                                if (currentNodeIndex + BACK_INDICES >= 0)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + BACK_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Front);
                                }
                            }
                            // Sideways exits from a Front entry are gated by the diagonal flags
                            // canMoveBackRight and canMoveBackLeft, not canMoveRight or
                            // canMoveLeft.
                            if (canMoveBackRight && currentChunk.frontToRight)
                            {
                                if(currentNodeIndex % chunksPerRow + RIGHT_INDICES < chunksPerRow)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + RIGHT_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Left);
                                }
                            }
                            if (canMoveBackLeft && currentChunk.frontToLeft)
                            {
                                //Check if current index will be out of bounds
                                if (currentNodeIndex % chunksPerRow + LEFT_INDICES >= 0)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + LEFT_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Right);
                                }
                            }
                            break;
                        // Mirrors the Front case: straight through uses frontToBack, and sideways
                        // exits use backToRight and backToLeft with the forward diagonal flags.
                        case VisitingSide.Back: //We are searching BACKWARDS (-x axis)
                            if (canMoveForward && currentChunk.frontToBack)
                            {
                                if (currentNodeIndex + FORWARD_INDICES < occlusionData.Length)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + FORWARD_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Back);
                                }
                            }
                            if (canMoveForwardRight && currentChunk.backToRight)
                            {
                                if (currentNodeIndex % chunksPerRow + RIGHT_INDICES < chunksPerRow)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + RIGHT_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Left);
                                }
                            }
                            if (canMoveForwardLeft && currentChunk.backToLeft)
                            {
                                //Check if current index will be out of bounds
                                if (currentNodeIndex % chunksPerRow + LEFT_INDICES >= 0)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + LEFT_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Right);
                                }
                            }
                            break;
                        case VisitingSide.Right: //We are searching BACKWARDS FROM THE RIGHT (-z axis)
                            // Entered from Right: the forward and back exits use frontToRight and
                            // backToRight, and straight through to the left uses leftToRight.
                            if (canMoveForwardLeft && currentChunk.frontToRight)
                            {
                                if(currentNodeIndex + FORWARD_INDICES < occlusionData.Length)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + FORWARD_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Back);
                                }
                            }
                            if (canMoveBackLeft && currentChunk.backToRight)
                            {
                                //Check if current index will be out of bounds
                                if (currentNodeIndex + BACK_INDICES >= 0)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + BACK_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Front);
                                }
                            }
                            if (canMoveLeft && currentChunk.leftToRight)
                            {
                                //Check if current index will be out of bounds
                                if (currentNodeIndex % chunksPerRow + LEFT_INDICES >= 0)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + LEFT_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Right);
                                }
                            }
                            break;
                        // Mirrors the Right case with frontToLeft, backToLeft and leftToRight.
                        case VisitingSide.Left: //We are searching FORWARD FROM THE LEFT (z axis)
                            if (canMoveForwardRight && currentChunk.frontToLeft)
                            {
                                //Check if current index will be out of bounds
                                if (currentNodeIndex + FORWARD_INDICES < occlusionData.Length)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + FORWARD_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Back);
                                }
                            }
                            if (canMoveBackRight && currentChunk.backToLeft)
                            {
                                //Check if current index will be out of bounds
                                if(currentNodeIndex + BACK_INDICES >= 0)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + BACK_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Front);
                                }
                            }
                            if (canMoveRight && currentChunk.leftToRight)
                            {
                                if (currentNodeIndex % chunksPerRow + RIGHT_INDICES < chunksPerRow)
                                {
                                    searchQueue.Enqueue(currentNodeIndex + RIGHT_INDICES);
                                    visitingSideQueue.Enqueue(VisitingSide.Left);
                                }
                            }
                            break;
                    }
                }
            }

        }
        #endregion
    }

    /// <summary>
    /// Get the valid search direction if moving from a point to a bounding volume. The side that is not valid represents what the direction (forward, back, right, left) the points origin is relative to the bound volume. 
    /// E.g. getting the validity of moving forward, but origin.z is greater than boundsCenter.z means forward is valid, as we only search in directions that would not backtrack to see what has already been viewed.
    /// </summary>
    /// <param name="origin"></param>
    /// <param name="boundsCenter"></param>
    /// <param name="canMoveForward">Forward (along the x axis on XZ plane).</param>
    /// <param name="canMoveBack">Backwards (against the x axis on XZ plane).</param>
    /// <param name="canMoveRight">Right (along the z axis on XZ plane).</param>
    /// <param name="canMoveLeft">Left (against the z axis on XZ plane).</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void GetValidSearchDirections(in Vector3 origin, in Vector3 boundsCenter, Vector3 boundsHalfSize, out bool canMoveForward, out bool canMoveBack,
        out bool canMoveRight, out bool canMoveLeft, out bool canMoveForwardRight, out bool canMoveForwardLeft, out bool canMoveBackRight, out bool canMoveBackLeft)
    {
        // The box is tested at all eight corners, flipping one half-size sign at a time. The y
        // flips revisit corners with the same x and z, so only the four xz corners affect the
        // result. boundsHalfSize is a by-value copy, so the flips don't reach the caller.
        Vector3 corner = boundsCenter + boundsHalfSize;

        // Each flag becomes true if any corner lies on its side of a line through the origin: top
        // and bottom split on x, right and left on z, topRight and topLeft on x + z, and
        // bottomRight and bottomLeft on x - z. All comparisons are inclusive.
        bool top = corner.x >= origin.x;
        bool bottom = corner.x <= origin.x;
        bool right = corner.z >= origin.z;
        bool left = corner.z <= origin.z;
        bool topRight = (corner.z - origin.z) >= (origin.x - corner.x);
        bool topLeft = (corner.z - origin.z) <= (origin.x - corner.x);
        bool bottomRight = (corner.x - origin.x) >= (corner.z - origin.z);
        bool bottomLeft = (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.x = -boundsHalfSize.x;
        corner = boundsCenter + boundsHalfSize;

        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.y = -boundsHalfSize.y;
        corner = boundsCenter + boundsHalfSize;
        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.x = -boundsHalfSize.x;
        corner = boundsCenter + boundsHalfSize;
        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.z = -boundsHalfSize.z;
        corner = boundsCenter + boundsHalfSize;
        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.x = -boundsHalfSize.x;
        corner = boundsCenter + boundsHalfSize;
        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.y = -boundsHalfSize.y;
        corner = boundsCenter + boundsHalfSize;
        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        boundsHalfSize.x = -boundsHalfSize.x;
        corner = boundsCenter + boundsHalfSize;
        top = top || corner.x >= origin.x;
        bottom = bottom || corner.x <= origin.x;
        right = right || corner.z >= origin.z;
        left = left || corner.z <= origin.z;
        topRight = topRight || (corner.z - origin.z) >= (origin.x - corner.x);
        topLeft = topLeft || (corner.z - origin.z) <= (origin.x - corner.x);
        bottomRight = bottomRight || (corner.x - origin.x) >= (corner.z - origin.z);
        bottomLeft = bottomLeft || (corner.x - origin.x) <= (corner.z - origin.z);

        // Each result requires the box to reach three half-planes. Example: origin (0,0,0), center
        // (100,0,0), half size 15; the corners span x 85..115 and z -15..15, so top, right, left,
        // topRight and bottomRight hold, and only canMoveRight, canMoveForwardRight and
        // canMoveBackRight come out true. A box containing the origin makes all eight true.
        canMoveForward = right & topRight & bottomLeft;
        canMoveRight = top & topRight & bottomRight;
        canMoveLeft = bottom & bottomLeft & topLeft;
        canMoveBack = left & bottomRight & topLeft;
        canMoveForwardRight = topRight & right & top;
        canMoveForwardLeft = bottomLeft & right & bottom;
        canMoveBackRight = bottomRight & left & top;
        canMoveBackLeft = topLeft & left & bottom;
    }
}
