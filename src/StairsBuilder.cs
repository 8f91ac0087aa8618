/*
 * Drives interactive placement of runs of stairs. Before the first build press the builder tracks
 * a single start cell, snapping to nearby stairs or floors and letting the player rotate. That
 * press locks the start and yaw and turns useEndPoint on, after which the aim point sets dragDiff
 * and the preview becomes a grid of holograms, one per cell. A second valid press makes
 * OnBuildPress return true, GenerateNetworkData clones stairsBuildInfo into a StairsBuildAction
 * and resets, and Build places one stairs instance per buildable cell. GetOffsetDirections is the
 * layout rule shared by previews, counting and building.
 */
using System.Collections.Generic;
using UnityEngine;
using Multiplayer.Actions.NetworkActions;

public class StairsBuilder : ProceduralBuilder
{
	/// <summary>
	/// The request being edited; its startCorner, rotation and dragDiff are rewritten during
	/// updates and cloned when sending.
	/// </summary>
	public StairsBuildInfo stairsBuildInfo = new StairsBuildInfo();

	/// <summary>
	/// Validity of the first hologram, refreshed after every start or end point update and returned
	/// by CheckBuildIsValid.
	/// </summary>
	public bool canBuildHere;
	[SnapLayer]
	[SerializeField] private string floorSnapLayer;
	[SnapLayer]
	[SerializeField] private string stairSnapLayer;

	[Space(10)]
	private readonly List<StreamedHologramData> stairHolograms = new List<StreamedHologramData>();
	private readonly HashSet<string> layerFilters = new HashSet<string>();
	private int numActiveHolograms;

	private Vector3 startPoint = Vector3.zero;
	private Vector3 endPoint = Vector3.zero;

	/// <summary>
	/// Yaw in quarter turns chosen by the player or a snap target; copied into
	/// stairsBuildInfo.rotation.
	/// </summary>
	private int myCurrentYawRotation = 0;

	private PlayerBuilder.Perspective myCurrentPerspective;
	/// <summary>
	/// False while choosing the start cell, true while dragging out the far corner; it disables
	/// snapping and rotation and switches unit counting to the dragged area.
	/// </summary>
	private bool useEndPoint = false;
	/// <summary>
	/// Snap target and snap point index from the previous update; a change marks the next snap as
	/// initial, so its suggested yaw is applied only once.
	/// </summary>
	private GenericMachineInstanceRef lastSnapMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
	private int lastSnapIndex = 0;

	public override int currentNumUnits
	{
		get
		{
			if( curBuilderInfo == null )
			{
				return 0;
			}
			else if( !useEndPoint )
			{
				return 1;
			}
			else
			{
				// Product of the dragged extents on x and z, e.g. dragDiff (2, 3, -1) gives 3 * 2
				// = 6 cells; the height difference adds no cells.
				return (WELVEREL_Utils.Abs( stairsBuildInfo.dragDiff.x ) + 1) * (WELVEREL_Utils.Abs( stairsBuildInfo.dragDiff.z ) + 1);
			}
		}
	}

	public override bool allowSnapping
	{
		get { return !useEndPoint; }
	}

	public override bool needsSnapRaycasts
	{
		get { return !useEndPoint; }
	}

	public override bool canRotate
	{
		get { return !useEndPoint; }
	}

	protected void OnEnable()
	{
		// Rebuilt on each enable so the set matches the serialized snap layer names.
		layerFilters.Clear();
		layerFilters.Add( floorSnapLayer );
		layerFilters.Add( stairSnapLayer );
	}

	public override void OnReset()
	{
		canBuildHere = false;
		useEndPoint = false;

		// Rounds the inherited yaw to the nearest quarter turn, e.g. 130 / 90 = 1.44 rounds to 1,
		// giving 90.
		myCurrentYawRotation = Mathf.RoundToInt( currentYawRotation / 90f ) * 90;

		SetHologramCount( 0 );

		FactorySimManager.instance.snapCubePool.ClearAll();
	}

	public void SetHologramCount( int count )
	{
		while( count > stairHolograms.Count )
		{
			// The primary hologram fills slot 0 so the single-cell preview and the grid share it;
			// CreateNewInstance reads slot 0 back as myHolo.
			if( stairHolograms.Count == 0 && myHolo != null )
			{
				//Use the primary hologram if there are no extra holograms
				stairHolograms.Add( myHolo );
			}
			else
			{
				stairHolograms.Add( curBuilderInfo.GenerateUnbuiltHologramData() );
			}
		}

		// Only previously active slots beyond the new count are hidden; slots that were never
		// active are left alone.
		for( int i = count; i < numActiveHolograms; i++ )
		{
			stairHolograms[i].AbandonHologramPreview();
		}

		numActiveHolograms = count;
	}

	public override void CreateNewInstance( BuilderInfo newType )
	{
		newType.InitGridInfo( ref myNewGridInfo, currentVariationIndex, true );
		myVisuals = null;

		// Keeps any existing slot 0 as the primary hologram and creates one only when the pool is
		// empty.
		if( stairHolograms.Count == 0 )
		{
			stairHolograms.Add( newType.GenerateUnbuiltHologramData() );
		}
		myHolo = stairHolograms[0];
		myHolo.ShowUnbuilt( false );
	}

	public void RefreshHolograms()
	{
		var gm = GridManager.instance;

		int num = currentNumUnits;
		// The pool is resized before the layout so every index computed below exists.
		SetHologramCount( num );

		if( num == 0 )
		{
			return;
		}

		// Without an end point the drag is treated as zero, giving numX and numZ of 1, so only the
		// start cell is laid out.
		GetOffsetDirections( stairsBuildInfo.rotation, useEndPoint ? stairsBuildInfo.dragDiff : Vector3Int.zero, out Vector3Int offsetDir, out Vector3Int sideOffsetDir, out int numX, out int numZ );

        Quaternion rotation = GridInfo.GetRotation( stairsBuildInfo.rotation );

		Vector3Int start = stairsBuildInfo.startCorner;
		for( int z = 0; z < numZ; z++ )
		{
			for( int x = 0; x < numX; x++ )
			{
				// Row-major index matching Build's i % numX and i / numX split, so each preview
				// slot shows the cell Build would place at that index.
				int index = x + z * numX;

				Vector3Int pos = start + sideOffsetDir * x + offsetDir * z;

				// Cells are addressed by their minimum corner; the hologram sits at the cell's
				// horizontal centre and bottom face.
				Vector3 worldPos = new Vector3( pos.x + 0.5f, pos.y, pos.z + 0.5f );

				// Each cell gets its own validity, but only slot 0's result feeds canBuildHere.
				stairHolograms[index].isValidBuild = CheckCanBuildStairs( in pos, curBuilderInfo, gm );

				stairHolograms[index].SetTransform( in worldPos, in rotation );
                stairHolograms[index].ShowUnbuilt( false );
			}
		}
	}

	public override bool OnBuildPress()
	{
		if( myHolo != null )
		{
			if( !useEndPoint )
			{
				// First press: it needs resources for the one unit shown and a valid start before
				// anything is locked.
				if( !Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources(curBuilderInfo, currentNumUnits) )
				{
					Player.instance.audio.buildError.PlayRandomClip();
					UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
				}
				else if( myHolo.isValidBuild )
				{
					canBuildHere = true;
					// Refreshes while still in single-cell mode, then fixes the start, clears the
					// drag and copies the chosen yaw before the first drag layout.
					RefreshHolograms();

					useEndPoint = true;
					endPoint = currentAimTarget;
					startPoint = myHolo.currentHologramPosition;
					stairsBuildInfo.dragDiff = Vector3Int.zero;
					stairsBuildInfo.rotation = myCurrentYawRotation;
					Reassemble();

					Player.instance.audio.secondaryBuildClick.PlayRandomClip();
				}
				else
				{
					Player.instance.audio.buildError.PlayRandomClip();
				}
			}
			else
			{
				// Second press: only this path returns true, which tells the caller to commit the
				// build.
				if( canBuildHere && (Player.instance.inventory.HasResources(curBuilderInfo, currentNumUnits) || Player.instance.cheats.infiniteCrafting) )
				{
					Player.instance.audio.buildClick.PlayRandomClip();
					return true;

				}

				Player.instance.audio.buildError.PlayRandomClip();
				if( !Player.instance.cheats.infiniteCrafting && !Player.instance.inventory.HasResources( curBuilderInfo, currentNumUnits ) )
				{
					UIManager.instance.hud.constructableCursor.StartRecipeNameShakeAnim();
				}
			}

		}

		return false;
	}

	public override void OnRotate()
	{
		if( !useEndPoint )
		{
			base.OnRotate();
			// Adding 810 adds 90 plus two full turns, so the yaw steps a quarter turn, e.g. 270
			// gives 1080 % 360 = 0.
			myCurrentYawRotation = (myCurrentYawRotation + 810) % 360;
		}
	}

	public override void UpdatePlaceableInstanceVisibility( bool shouldShow, BuilderInfo info, ref StreamedHologramData curHolo )
	{
		if( !shouldShow )
		{
			SetHologramCount( 0 );
		}

		base.UpdatePlaceableInstanceVisibility( shouldShow, info, ref curHolo );
	}

	public override BuildMachineAction GenerateNetworkData()
	{
		// PreBuild sets the type and empties the ids so Build generates new ones; the clone is
		// taken before PostBuild resets the builder.
		PreBuild();

		var action = new StairsBuildAction();
		action.info = (StairsBuildInfo)stairsBuildInfo.Clone();

		PostBuild();

		return action;
	}
	public override bool BuildFromNetworkData(NetworkBuildInfo buildInfo, bool forceBuild)
	{
		if( buildInfo is StairsBuildInfo castInfo )
		{
			// Builds from network data never remove resources here.
			return Build( castInfo, false, forceBuild );
		}
		else
		{
			Debug.LogError( $"Cannot build {buildInfo.GetType()} out of {name}" );
			return false;
		}
	}
	/// <summary>
	/// Places one stairs instance per cell of the dragged grid. With an empty machineIds list it
	/// records each new id, or 0 for a cell that failed the check. With a filled list there must be
	/// exactly one entry per cell; it reuses those ids and skips cells marked 0, so a replay
	/// repeats the first outcome. It returns true when at least one stairs was placed, and
	/// resources are taken only for the units placed.
	/// </summary>
	private static bool Build(StairsBuildInfo buildInfo, bool removeResources, bool forceBuild, List<StairsVisuals> logObjs = null)
	{
		if( !(SaveState.GetResInfoFromId( buildInfo.machineType ) is StairsDefinition machineDef) )
		{
			Debug.LogError( $"Invalid floor definition given: {buildInfo.machineType}=>{SaveState.GetResInfoFromId( buildInfo.machineType )}" );
			return false;
		}
		else if( !(machineDef.builderPrefab is StairsVisuals) )
		{
			Debug.LogError( $"Invalid floor visuals prefab for: {machineDef}=>{machineDef.builderPrefab}" );
			return false;
		}

		GetOffsetDirections( buildInfo.rotation, buildInfo.dragDiff, out Vector3Int offsetDir, out Vector3Int sideOffsetDir, out int numX, out int numZ );

		Vector3Int start = buildInfo.startCorner;
		int num = numX * numZ;

		// A missing list is treated as empty, which means ids will be recorded.
		if( buildInfo.machineIds == null )
		{
			buildInfo.machineIds = new List<uint>();
		}

		bool haveStoredIds = buildInfo.machineIds.Count > 0;
		if( haveStoredIds && buildInfo.machineIds.Count != num )
		{
			Debug.LogError( $"Mismatched number of ids for: {buildInfo.startCorner}=>{buildInfo.dragDiff} with {buildInfo.machineIds.Count} ids. Expecting {num}" );
			return false;
		}

		int numPlaced = 0;
		var gm = GridManager.instance;

		for( int i = 0; i < num; i++ )
		{
			if( haveStoredIds && buildInfo.machineIds[i] == 0 )
			{
				//This index has failed before. Don't try again
				continue;
			}

			Vector3Int pos = start + (i % numX) * sideOffsetDir + (i / numX) * offsetDir;

			StairsInstance holder = machineDef.CreateBaseInstance();
			ref GridInfo tempGridInfo = ref holder.gridInfo;
			tempGridInfo.SetTransformData( in pos, in buildInfo.rotation );

			// forceBuild skips the buildable check, so every cell not already marked 0 is built.
			if( !forceBuild && !gm.CheckBuildableIncludingVoxelsAt( tempGridInfo ) )
			{
				if( !haveStoredIds )
				{
					// A placeholder 0 keeps each later id at its cell index.
					buildInfo.machineIds.Add( 0 );
				}

				continue;
			}

			// With no stored ids the instance starts with id 0, and the id read from the returned
			// reference is recorded below.
			holder.commonInfo.instanceId = haveStoredIds ? buildInfo.machineIds[i] : 0;
			MachineInstanceRef<StairsInstance> instRef = machineDef.BuildTypedInstance( ref holder );

			if( !haveStoredIds )
			{
				buildInfo.machineIds.Add( instRef.instanceId );
			}

			numPlaced++;
		}

		if( removeResources && numPlaced > 0 && !Player.instance.cheats.infiniteCrafting )
		{
			Player.instance.data.inventory.TryRemoveResources( buildInfo.machineType, numPlaced );
		}

		return numPlaced > 0;
	}

	private void PreBuild()
	{
		stairsBuildInfo.machineIds.Clear();
		stairsBuildInfo.machineType = curBuilderInfo.uniqueId;
	}

	private void PostBuild()
	{
		OnReset();
	}

	public override bool OnCancel()
	{
		if( curBuilderInfo != null )
		{
			// Cancel while dragging only steps back to start selection and returns false;
			// otherwise returning true lets the caller leave the builder.
			if( useEndPoint )
			{
				useEndPoint = false;
				Player.instance.audio.buildGoBack.PlayRandomClip();
				RefreshHolograms();
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			return true;
		}
	}

	public override void OnUpdate()
	{
		if( myHolo == null )
			return;

		Vector3 placementPosition = currentAimTarget;

		if( curBuilderInfo != null )
		{
			myCurrentPerspective = currentPerspective;

			if( !useEndPoint )
			{
				// Before the first press the start follows the aim; afterwards the aim only moves
				// the end point.
				UpdateStartPoint(placementPosition);
			}
			else
			{
				endPoint = placementPosition;
				Reassemble();
			}
		}
	}

	public void Reassemble()
	{
		if( useEndPoint )
		{
			Vector3 pos = endPoint;
			// In first and third person the end point is taken along the camera ray: the hit on
			// the horizontal plane through the start cell, unless the aim point is nearer. If the
			// ray misses the plane, the aim distance along the camera forward is used.
			if( myCurrentPerspective == PlayerBuilder.Perspective.FirstPerson || myCurrentPerspective == PlayerBuilder.Perspective.ThirdPerson )
			{
				// GetPos(0) yields startCorner, because index 0 has no column or row offset.
				Vector4 p = WELVEREL_Utils.GetPlaneFromNormal( GetPos( 0 ), Vector3.up );
				if( WELVEREL_Utils.GetPlaneIntersect( p, Player.instance.cam.transform.position, Player.instance.cam.transform.forward, out Vector3 myPlanePos ) )
				{
					float mag1 = WELVEREL_Utils.Distance( Player.instance.cam.transform.position, myPlanePos );
					float mag2 = WELVEREL_Utils.Distance( Player.instance.cam.transform.position, endPoint );

					if( mag2 < mag1 )
					{
						pos = Player.instance.cam.transform.position + mag2 * Player.instance.cam.transform.forward;
					}
					else
					{
						pos = myPlanePos;
					}
				}
				else
				{
					pos = Player.instance.cam.transform.position + WELVEREL_Utils.Distance( Player.instance.cam.transform.position, endPoint ) * Player.instance.cam.transform.forward;
				}
			}

			// The resulting cell minus startCorner becomes dragDiff.
			UpdateEndPoint( WELVEREL_Utils.GetVoxel( pos + Vector3.up * 0.01f ) );
		}
		else
		{
			UpdateStartPoint( startPoint );
		}
	}

	/// <summary>
	/// Tests one cell with the builder's grid setup and current variation against every check
	/// option.
	/// </summary>
	public bool CheckCanBuildStairs( in Vector3Int pos, BuilderInfo info, GridManager gm )
	{
		GridInfo myNewGridInfo = new GridInfo();
		info.InitGridInfo( ref myNewGridInfo, currentVariationIndex, true );
		myNewGridInfo.minPos = pos;
		return gm.CheckBuildableAt( ref myNewGridInfo, GridManager.CheckOptions.ALL );
	}

	/// <summary>
	/// Turns a yaw and a start-to-end offset into step vectors and counts. Columns run along the
	/// rotated right axis and rows along the rotated forward axis, each count being the absolute
	/// projection plus one. The forward step gains one unit of height so each row is a step, and
	/// both steps are flipped to point toward the drag. If the rotation leaves the axes unchanged,
	/// diff (2, 0, -3) gives numX 3, numZ 4, right (1,0,0), and forward (0,1,1) negated to
	/// (0,-1,-1).
	/// </summary>
	public static void GetOffsetDirections( int yaw, Vector3Int startToEndDiff,
	                                        out Vector3Int forwardAndUp, out Vector3Int localRight, out int numX, out int numZ )
	{
		forwardAndUp = Vector3Int.forward;
		localRight = Vector3Int.right;

		WELVEREL_Utils.RotateXZ( yaw, ref forwardAndUp );
		WELVEREL_Utils.RotateXZ( yaw, ref localRight );

		bool rightIsPositive = WELVEREL_Utils.Dot( localRight, startToEndDiff ) >= 0;
		bool forwardIsPositive = WELVEREL_Utils.Dot( forwardAndUp, startToEndDiff ) >= 0;

		numX = WELVEREL_Utils.Abs( WELVEREL_Utils.Dot( startToEndDiff, localRight ) ) + 1;
		numZ = WELVEREL_Utils.Abs( WELVEREL_Utils.Dot( startToEndDiff, forwardAndUp ) ) + 1;

		// Height is added before the sign flip, so a backward drag also steps down.
		forwardAndUp.y += 1;

		if( !forwardIsPositive )
		{
			forwardAndUp = -forwardAndUp;
		}
		if( !rightIsPositive )
		{
			localRight = -localRight;
		}
	}

	private void UpdateEndPoint( Vector3Int point )
	{
		Vector3Int start = stairsBuildInfo.startCorner;
		Vector3Int diff = point - start;

		stairsBuildInfo.dragDiff = diff;

		RefreshHolograms();
		// Validity comes from the first cell only.
		canBuildHere = myHolo.isValidBuild;
	}

	public override void SetGridDimensions( Transform dimensionsBox )
	{
		if( useEndPoint )
		{
			Vector3 diff = stairsBuildInfo.dragDiff;

			// The box size on each axis is the dragged extent plus one.
			Vector3 sizes = new Vector3( WELVEREL_Utils.Abs( diff.x ) + 1, WELVEREL_Utils.Abs( diff.y ) + 1, WELVEREL_Utils.Abs( diff.z ) + 1 );
			dimensionsBox.localScale = sizes;

			// For y, the box centre ends at startCorner.y plus (min(0, 2*dy) - 1 + 1) / 2, so dy 3
			// keeps it at startCorner.y and dy -2 moves it to startCorner.y - 2; on x, dx 2 puts
			// it at startCorner.x + 1.5.
			diff.y = Mathf.Min( 0, (diff.y * 2) ) - 1;

			dimensionsBox.position = stairsBuildInfo.startCorner + (diff + Vector3.one) * 0.5f;
		}
		else
		{
			dimensionsBox.localScale = Vector3.one;
			dimensionsBox.position = stairsBuildInfo.startCorner + new Vector3( 0.5f, 0, 0.5f );
		}

		dimensionsBox.rotation = Quaternion.identity;
	}

	private void UpdateStartPoint( Vector3 placementPosition )
	{
		bool isInitial = false;
		bool isSnapping = false;
		if( Player.instance.builder.HasSnapRaycastHit )
		{
			//Prefer attaching stairs to other stairs for now
			var gm = GridManager.instance;
			bool hasStairHit = Player.instance.builder.GetNearestSnapHitForStairs( out PlayerBuilder.SnapPointHitData stairSnapPointHit, SnapPointData.SnapLayers.Stairs, customDistLeeway: 0.5f );
			bool hasFloorHit = Player.instance.builder.GetNearestSnapHitForStairs( out PlayerBuilder.SnapPointHitData floorSnapPointHit, SnapPointData.SnapLayers.Floor, customDistLeeway: 0.5f );
			// A stairs snap wins over a floor snap unless the floor hit is more than 0.5 closer.
			if( hasStairHit && (!hasFloorHit || (hasFloorHit && stairSnapPointHit.distance <= floorSnapPointHit.distance + 0.5f)) )
			{
				GenericMachineInstanceRef machineRef = stairSnapPointHit.instRef;
				SnapPointData data = stairSnapPointHit.snapData;
				ref GridInfo machineGridInfo = ref machineRef.GetGridInfo();

				isSnapping = true;
				// A new target or snap point starts an initial snap; the suggested yaw is applied
				// only then, so later player rotation on the same point is kept.
				if( !machineRef.Equals( lastSnapMachine ) || data.index != lastSnapIndex )
				{
					lastSnapMachine = machineRef;
					lastSnapIndex = data.index;
					isInitial = true;
				}

				if( machineRef.IsValid() )
				{
					placementPosition = data.GetSnapToWorldPosition( in machineGridInfo );
					if( isInitial )
					{
						myCurrentYawRotation = (data.snapToLocalYawRot + machineGridInfo.yawRot) % 360;
					}
				}
			}
			else if( hasFloorHit )
			{
				GenericMachineInstanceRef machineRef = floorSnapPointHit.instRef;
				SnapPointData data = floorSnapPointHit.snapData;
				ref GridInfo machineGridInfo = ref machineRef.GetGridInfo();
				Vector3 toSnapPos = data.GetSnapToWorldPosition( in machineGridInfo );
				// toTarget points from the floor snap point to its snap-to position and forward
				// from the camera to that position; a positive dot means the player faces along
				// the snap.
				Vector3 toTarget = toSnapPos - data.GetWorldPos( in machineGridInfo );
				Vector3 forward = toSnapPos - Player.instance.cam.transform.position;

				isSnapping = true;
				if( !machineRef.Equals( lastSnapMachine ) || data.index != lastSnapIndex )
				{
					lastSnapMachine = machineRef;
					lastSnapIndex = data.index;
					isInitial = true;
				}

				Vector3 pos = data.GetSnapToWorldPosition( in machineGridInfo );
				Vector3Int key = WELVEREL_Utils.GetVoxel( pos + Vector3.up * 0.01f );
				int rot = (data.snapToLocalYawRot + machineGridInfo.yawRot) % 360;
				bool aligned = myCurrentYawRotation == rot;
				// On the first update at this point, alignment comes from the view direction
				// rather than the current yaw. Facing along the snap with a free cell takes the
				// snap yaw and position; facing away with a free cell turns the stairs round.
				if( isInitial )
				{
					aligned = Vector3.Dot( forward.normalized, toTarget.normalized ) > 0;
					//Default to rotation and pos on first build so players can understand how they work
					if( aligned && gm.CheckForMachineAt( in key ) == false )
					{
						placementPosition = toSnapPos;
						myCurrentYawRotation = rot;
					}

					//On initial hit, if stairs is "backwards" and stairs down is not blocked, then auto rotate
					if( !aligned && gm.CheckForMachineAt( in key ) == false )
					{
						myCurrentYawRotation = (rot + 180) % 360;
					}
				}
				if( aligned )
				{
					//If there is a stair on a floor, it will try to place itself inside the floor
					//Instead, offset it by 1 to not overlap
					pos.y += 1;
					key.y += 1;
				}
				// The snapped position is used only when the chosen cell holds no machine;
				// otherwise the raw aim point stays.
				if( gm.CheckForMachineAt( in key ) == false )
				{
					placementPosition = pos;
					if( isInitial )
					{
						if( aligned )
						{
							//If there is an empty space above the floor, it can use the default orientation
							//It will be same as snap position
							myCurrentYawRotation = rot;
						}
						else
						{
							//If above floor is blocked, offset it
							myCurrentYawRotation = (rot + 180) % 360;
						}
					}
				}
			}
		}
		if( isSnapping == false )
		{
			//Invalidate last snapped machine if not currently snapping
			lastSnapMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
		}

		startPoint = placementPosition;
		// x and z are floored to the containing cell while y is rounded, so heights of 2.99 and
		// 3.2 both give 3.
		stairsBuildInfo.startCorner.x = WELVEREL_Utils.FloorToInt( placementPosition.x );
		stairsBuildInfo.startCorner.y = WELVEREL_Utils.RoundToInt( placementPosition.y );
		stairsBuildInfo.startCorner.z = WELVEREL_Utils.FloorToInt( placementPosition.z );
		stairsBuildInfo.rotation = myCurrentYawRotation;

		RefreshHolograms();
		canBuildHere = myHolo.isValidBuild;
	}

	public override bool CheckBuildIsValid( ref GridInfo gridInfo )
	{
		// Returns the value from the last start or end update; the grid info passed in is ignored.
		return canBuildHere;
	}

	/// <summary>
	/// Used only with index 0, where it returns startCorner as a Vector3.
	/// </summary>
	Vector3 GetPos(int index )
	{
		Vector3Int start = stairsBuildInfo.startCorner;
		GetOffsetDirections( stairsBuildInfo.rotation, start, out Vector3Int offsetDir, out Vector3Int sideOffsetDir, out int numX, out int numZ );

		int x = index % numX;
		int z = index / numX;

		start += x * sideOffsetDir + z * offsetDir;

		return start;
	}
}
