/*
 * Turns keyframed mesh animations into flip-books in which each shown frame is a whole mesh
 * swapped onto one renderer. CloneAndBuildTweenFrames copies a FlipBookAnims set and loads its
 * keyframe prefabs. It adds in-between keyframes to reach the desired frame density, gives each
 * keyframe a mesh (copied from its prefab or tweened between neighbouring prefab meshes), builds
 * short transition anims for each BlendsFrom entry, then drops the prefab references. Player looks
 * anims up by name, advances time in Update, picks the keyframe at or before the current frame and
 * swaps the mesh. Frame numbers count at 30 per second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 30 FPS.
public class FlipBookAnimManager {

	//##########################################
	// FlipBookAnimManager
	//##########################################

	const int frameRate = 30;

	public static DebugOptionBool s_useFlipBookAnims = new DebugOptionBool("Enemy/Use FlipBook anims",true,null,false,null,"flip");
	public static bool s_enabled = true;

	/// <summary>
	/// Desired generated frames per second; it is cast to float when sizing both the in-between
	/// keyframes and the blend anims.
	/// </summary>
	static DebugOption desiredFlipBookFramesPerSecond = new DebugOption( "Debug/FlipBook/DesirdFPS", 15.0f, 1, 30 );

	/// <summary>
	/// Works on a clone, so the passed set's arrays are left unchanged; prefabs loaded here are
	/// released again before returning.
	/// </summary>
	public static FlipBookAnims CloneAndBuildTweenFrames( FlipBookAnims in_anims )
	{
		FlipBookAnims		anims = (FlipBookAnims)in_anims.Clone();
anims.LoadFramePrefabs();

		int				numExistingFrames = 0;
		int				numNewFrames = 0;
		int				numBlendFrames = 0;


		for( int i=0; i<anims.anims.Length; ++i )
		{
			FlipBookAnim	anim = anims.anims[i];

			List<FlipBookAnim.AnimFrame>	newKeyFrames = new List<FlipBookAnim.AnimFrame>();
			numExistingFrames += anim.frames.Length;


			// Pairs each keyframe with its successor; the final keyframe is appended after this
			// loop, or skipped for an empty anim.
			for( int j=0; j<anim.frames.Length-1; ++j )
			{
				newKeyFrames.Add( anim.frames[j] );
				// Frame numbers must rise strictly; the in-between spacing and the later
				// bracketing searches rely on it.
				L.Assert( anim.frames[j+1].frame > anim.frames[j].frame, "Frame # LESS than prev frame!  anim:" + anim.animName );

				float	startTime = anim.frames[j].frame / (float)frameRate;
				float	endTime = anim.frames[j+1].frame / (float)frameRate;
				float	delta = endTime - startTime;

				// Example: keyframes 0 and 30 give delta 1 s; at 15 fps that is 15 - 1 = 14 new
				// frames, so the span becomes 15 equal steps.
				int	numInbetweenFrames = (int)(delta * (float)desiredFlipBookFramesPerSecond) - 1;

				for( int k=0; k<numInbetweenFrames; ++k )
				{
					float	deltaPerNewFrame = delta / (numInbetweenFrames+1);

					// Rounded to the nearest whole frame; in the example the first step gives
					// 1/15*30 + 0.5 = 2.5, so frame 2, then 4, 6 and so on up to 28.
					int	newFrame = (int)((startTime + deltaPerNewFrame * (k+1)) * frameRate + 0.5f);

					// Rounding can collide with the previous frame or reach the next source
					// keyframe; skipping those keeps frame numbers strictly rising.
					if( newFrame <= newKeyFrames[newKeyFrames.Count-1].frame )
						continue;

					if( newFrame >= anim.frames[j+1].frame )
						continue;

					// Create new keyframe,  to be 'evaluated' later.
					{
						FlipBookAnim.AnimFrame	f = new FlipBookAnim.AnimFrame();
						f.frame = newFrame;
						newKeyFrames.Add( f );
						++numNewFrames;
					}
				}
			}

			if( anim.frames.Length > 0 )
				newKeyFrames.Add( anim.frames[anim.frames.Length-1] );

			if( newKeyFrames.Count > anim.frames.Length )
			{
				anim.frames = newKeyFrames.ToArray();
			}
		}


		// Process key frames that don't have an 'asset' fbx,  so create them via the MeshTweener.
		int	totalFrames = numExistingFrames + numNewFrames;
		// Holds one mesh per keyframe of all anims, in the order the loops visit them; writeMeshes
		// is that running index.
		Mesh[]	meshes = new Mesh[totalFrames];
		int	writeMeshes = 0;
		for( int j=0; j<anims.anims.Length; ++j )
		{
			FlipBookAnim	anim = anims.anims[j];

			int	lastKeyExistingFrame = -1;
			for( int k=0; k<anim.frames.Length; ++k )
			{
				FlipBookAnim.AnimFrame af = anim.frames[k];

		
				// A generated keyframe has no prefab, so its mesh is tweened between the nearest
				// earlier and later prefab keyframes, with the mix derived from its time relative
				// to theirs.
				if( af.framePrefab == null && k != anim.frames.Length )
				{
					int	nextKeyExistingFrame = -1;
					// Starting at k, which has no prefab, this finds the first later frame that
					// has one.
					for( int n=k; n<anim.frames.Length; ++n )
					{
						if( anim.frames[n].framePrefab != null )
						{
							nextKeyExistingFrame = n;
							break;
						}
					}

					// Generated frames sit between two source keyframes, so both neighbours exist
					// as long as every source prefab loaded.
					L.Assert( lastKeyExistingFrame != -1 && nextKeyExistingFrame != -1, "No prev or next keyframe!!" );

					float	mix = MathUtil.ClampScale( af.frameTime, anim.frames[lastKeyExistingFrame].frameTime, anim.frames[nextKeyExistingFrame].frameTime, 0, 1 );

					Mesh	mesh0 = anim.frames[lastKeyExistingFrame].framePrefab.GetComponent<MeshFilter>().sharedMesh;
					Mesh	mesh1 = anim.frames[nextKeyExistingFrame].framePrefab.GetComponent<MeshFilter>().sharedMesh;

					af.mesh = MeshTweener.Evaluate( mesh0, mesh1, mix );
					af.mesh.name = anim.animName + "_frame_" + writeMeshes;
				}
				else if( af.framePrefab == null )
				{
					
					// If frame is null here,  the copy the last one.
					if( writeMeshes > 0 ) // Shouldn't ever happen,  but just in case.
						af.mesh = meshes[writeMeshes-1];
				}
				else
				{
					// A prefab keyframe gets its own mesh built from the prefab's shared mesh, and
					// becomes the earlier neighbour for the generated frames after it.
					af.mesh = MeshTweener.CreateFromExistingMesh( af.framePrefab.GetComponent<MeshFilter>().sharedMesh );
					lastKeyExistingFrame = k;
				}

				meshes[writeMeshes] = af.mesh;

				++writeMeshes;
			}
		}




		// Update the 'blends from' anims.
		for( int animIdx=0; animIdx<anims.anims.Length; ++animIdx )
		{
			FlipBookAnim	anim = anims.anims[animIdx];

			// If blend is dependent on another anim existing,  then make sure that anim & mesh exists.

			if( anim.blendsFromAnims == null || anim.blendsFromAnims.Length == 0 )
				continue;

			// Each entry yields a transition anim: the source's first keyframe, then tweened
			// frames, then this anim's first keyframe.
			foreach( FlipBookAnim.BlendsFrom blendsFromAnim in anim.blendsFromAnims )
			{
				FlipBookAnim	fromAnim = null;
				// The first anim with a matching name is used.
				foreach( FlipBookAnim otherAnim in anims.anims )
				{
					if( otherAnim.animName == blendsFromAnim.fromAnim )
					{
						fromAnim = otherAnim;
						break;
					}
				}

				if( fromAnim == null )
				{
					L.LogError( "Couldn't find anim '" + blendsFromAnim.fromAnim );
					continue;
				}

				// Don't exceed anim durations.
				blendsFromAnim.blendTime = Mathf.Min( blendsFromAnim.blendTime, anim.animLength );
				blendsFromAnim.blendTime = Mathf.Min( blendsFromAnim.blendTime, fromAnim.animLength );

				// Example: blendTime 0.5 s at 15 fps gives (int)7.5 - 1 = 6 tweened frames and an
				// 8-slot array; with fewer than 1 frame, no blend is built.
				int	numFrames = (int)(blendsFromAnim.blendTime * (float)desiredFlipBookFramesPerSecond) - 1;

				if( numFrames < 1 )
					continue;

				numBlendFrames += numFrames;

				// Create a new anim.
				FlipBookAnim	newAnim = new FlipBookAnim();
				// The transition takes the source anim's name, matching BlendsFrom.fromAnim.
				newAnim.animName = fromAnim.animName;
				newAnim.frames = new FlipBookAnim.AnimFrame[numFrames+1+1];

				for( int frameIdx=0; frameIdx<1; ++frameIdx )
					newAnim.frames[frameIdx] = fromAnim.frames[frameIdx];

				float	timePerFrame = (blendsFromAnim.blendTime) / (numFrames+1);

				for( int frameIdx=0; frameIdx<numFrames; ++frameIdx )
				{
					// Frame numbers count from 0; with 6 frames over 0.5 s each step is 0.5/7 s,
					// so the first is (int)(2.14 + 0.5) = 2.
					int	desiredFrame = (int)( ( 0 + timePerFrame * (frameIdx+1) ) * frameRate + 0.5f );

					// Create the frame
					Mesh	fromMesh = null; // from = blend from
					bool	createdFromMesh = false;
					{
						// An exact keyframe mesh is reused; otherwise a temporary one is tweened
						// from the bracketing keyframes.
						foreach( FlipBookAnim.AnimFrame f in fromAnim.frames )
						{
							if( f.frame == desiredFrame )
							{
								fromMesh = f.mesh;
								break;
							}
						}

						if( fromMesh==null )
						{
							fromMesh = CreateMeshAtFrame( anims, fromAnim, desiredFrame );
							createdFromMesh = true;
						}
					}

					Mesh	toMesh = null; // to = blending back INTO this mesh
					bool	createdToMesh = false;
					{
						foreach( FlipBookAnim.AnimFrame f in anim.frames )
						{
							if( f.frame == desiredFrame )
							{
								toMesh = f.mesh;
								break;
							}
						}
	
						if( toMesh == null )
						{
							toMesh = CreateMeshAtFrame( anims, anim, desiredFrame );
							createdToMesh = true;
						}
		
					}

					FlipBookAnim.AnimFrame	newFrame = new FlipBookAnim.AnimFrame();
					newFrame.frame = desiredFrame;

					// Mix is the frame's time over blendTime: frame 2 of a 0.5 s blend gives
					// 2/30/0.5 ≈ 0.13, rising toward 1 at the end.
					float	mix = (desiredFrame/(float)frameRate) / blendsFromAnim.blendTime;
					newFrame.mesh = MeshTweener.Evaluate( fromMesh, toMesh, mix );
					newAnim.frames[frameIdx+1] = newFrame;

					// Only temporary meshes are destroyed; reused ones still belong to their
					// keyframes.
					if( createdFromMesh )
						GameObject.Destroy( fromMesh );

					if( createdToMesh )
						GameObject.Destroy( toMesh );
				}

				newAnim.frames[newAnim.frames.Length-1] = anim.frames[0];
				blendsFromAnim.blendAnim = newAnim;
			}
		}

		
		L.Log( " * ExistingFrms:"  + numExistingFrames 
			+ " NumNewFrms:" + numNewFrames 
			+ " NumBlendFrames:" + numBlendFrames 
			+ " Total:" + (numExistingFrames + numNewFrames + numBlendFrames) );

		// Only the prefab references are dropped; the built meshes stay on the keyframes.
		anims.UnloadFramePrefabs();

		return anims;
	}

	/// <summary>
	/// Tweens a mesh for a frame between the first and last keyframes, using the first pair that
	/// brackets it inclusively; outside that span it logs and returns null. Keyframes must already
	/// have meshes, and callers in this file destroy the result after use.
	/// </summary>
	static private Mesh CreateMeshAtFrame( FlipBookAnims anims, FlipBookAnim anim, int frame )
	{
		int	keyframeIdx = -1;
		for( int k=0; k<anim.frames.Length-1; ++k )
		{
			if( anim.frames[k].frame <= frame && frame <= anim.frames[k+1].frame )
			{
				keyframeIdx = k;
				break;
			}
		}

		if( keyframeIdx == -1 )
		{
			L.LogError( "Desired pos not between two frames!" );
			return null;
		}

		FlipBookAnim.AnimFrame	af0 = anim.frames[keyframeIdx];
		FlipBookAnim.AnimFrame	af1 = anim.frames[keyframeIdx+1];

		return MeshTweener.Evaluate( af0.mesh, af1.mesh, MathUtil.ClampScale( frame, af0.frame, af1.frame, 0, 1 ) );
	}





	//##########################################
	// FlipBookAnimManager
	//##########################################
	[Serializable]
	public class FlipBookAnim :  ICloneable
	{
		public string 				animName = "";
		public bool					loop = true;
		public AnimFrame[]			frames = null;
		/// <summary>
		/// Transitions into this anim, each chosen by the name of the anim that was playing before.
		/// </summary>
		public BlendsFrom[]			blendsFromAnims;

		[Serializable]
		public class BlendsFrom : ICloneable
		{
			public string		fromAnim;
			public float		blendTime;

			/// <summary>
			/// Built by CloneAndBuildTweenFrames and not serialized; null until then.
			/// </summary>
			[NonSerialized]
			public FlipBookAnim		blendAnim;
			

			/// <summary>
			/// Deep-copies blendAnim, but the copy's frames carry no meshes because AnimFrame.Clone
			/// copies only the serialized fields.
			/// </summary>
			public object Clone()
			{
				BlendsFrom		blends = new BlendsFrom();

				blends.fromAnim = fromAnim;
				blends.blendTime = blendTime;

				if( blendAnim != null )
					blends.blendAnim = (FlipBookAnim)blendAnim.Clone();

				return blends;
			}
		}


		[Serializable]
		public class AnimFrame :  ICloneable
		{
			public string				framePrefabFilename;
			/// <summary>
			/// Frame number in 30-per-second units; frameTime converts it to seconds, so 45 is 1.5
			/// s.
			/// </summary>
			public int					frame;

			[NonSerialized]
			public GameObject			framePrefab = null;
			[NonSerialized]
			public Mesh					mesh = null;

			public float	frameTime
			{
				get{ return frame/(float)FlipBookAnimManager.frameRate; }
			}

			public object Clone()
			{
				return new AnimFrame() { framePrefabFilename = framePrefabFilename, frame = frame };
			}

			/// <summary>
			/// Does nothing if already loaded. The path joins folder and file with one slash, so
			/// A/B and walk_01 become A/B/walk_01, and a failed load is logged.
			/// </summary>
			public void LoadFramePrefab( string optionalRootFolder )
			{
				if( framePrefab )
					return;

				string	path = "";

				if( !string.IsNullOrEmpty( optionalRootFolder ) )
				{
					path += optionalRootFolder;
					if( path[path.Length-1] != '/' )
						path += '/';
				}

				path += framePrefabFilename;

				framePrefab = (GameObject)Resources.Load( path );
		
				if( !framePrefab )
					L.LogError( "Couldn't load file: " + path );
			}

			/// <summary>
			/// Only clears the reference.
			/// </summary>
			public void UnloadFramePrefab()
			{
				if( !framePrefab )
					return;

				framePrefab = null;
			}

		}


		public int	lastAnimFrame
		{
			get{ return frames != null && frames.Length > 0 ? frames[frames.Length-1].frame : 0; }
		}

		/// <summary>
		/// Measured from frame 0 to the last keyframe, whatever the first keyframe's number.
		/// </summary>
		public float	animLength
		{
			get{ return frames != null && frames.Length > 0 ? frames[frames.Length-1].frameTime : 0; }
		}

		public object Clone()
		{
			FlipBookAnim	anim = new FlipBookAnim();
			anim.animName = animName;
			anim.loop = loop;

			if( frames != null )
			{
				anim.frames = new AnimFrame[frames.Length];
				for( int i=0; i<frames.Length; ++i )
				{
					anim.frames[i] = (AnimFrame)frames[i].Clone();
				}
			}

			if( blendsFromAnims != null )
			{
				anim.blendsFromAnims = new BlendsFrom[blendsFromAnims.Length];
				for( int i=0; i<blendsFromAnims.Length; ++i )
				{
					anim.blendsFromAnims[i] = (BlendsFrom)blendsFromAnims[i].Clone();
				}
			}


			return anim;
		}


		public void LoadFramePrefabs( string optionalRootFolder )
		{
			foreach( AnimFrame af in frames )
				af.LoadFramePrefab( optionalRootFolder );
		}

		public void UnloadFramePrefabs()
		{
			foreach( AnimFrame af in frames )
				af.UnloadFramePrefab();
		}

		/// <summary>
		/// Destroys the meshes of every keyframe, then recurses into built blend anims.
		/// </summary>
		public void DestroyMeshes()
		{
			foreach( AnimFrame af in frames )
			{
				if( af.mesh )
					GameObject.Destroy( af.mesh );
			}

			if( blendsFromAnims != null )
			{
				foreach( BlendsFrom blendFromAnim in blendsFromAnims )
				{
					if( blendFromAnim.blendAnim != null )
						blendFromAnim.blendAnim.DestroyMeshes();
				}
			}


		}


	}

	//##########################################
	// FlipBookAnimManager
	//##########################################
	public class FlipBookAnims :  ICloneable
	{
		public FlipBookAnim[]	anims = null;
		/// <summary>
		/// Root folder prefixed to each frame's Resources path by LoadFramePrefabs.
		/// </summary>
		public string			rootFbxFolder = "Dynamic/Flipbooks/Characters/FOLDER";

		public object Clone()
		{
			FlipBookAnims	anims = new FlipBookAnims();

			if( this.anims != null )
			{
				anims.anims = new FlipBookAnim[this.anims.Length];
				for( int i=0; i<this.anims.Length; ++i )
				{
					anims.anims[i] = (FlipBookAnim)this.anims[i].Clone();
				}
			}

			anims.rootFbxFolder = rootFbxFolder;

			return anims;
		}

		public void LoadFramePrefabs()
		{
			foreach( FlipBookAnim anim in anims )
				anim.LoadFramePrefabs( rootFbxFolder );
		}

		public void UnloadFramePrefabs()
		{
			foreach( FlipBookAnim anim in anims )
				anim.UnloadFramePrefabs();
		}

		public void DestroyMeshes()
		{
			foreach( FlipBookAnim anim in anims )
				anim.DestroyMeshes();
		}

	}


	/// <summary>
	/// Plays one anim at a time from a FlipBookAnims set by swapping meshes on a child RenderObject
	/// created at construction.
	/// </summary>
	public class Player
	{
		public float				rate;
		public float				time = 0.0f;
		public bool					loop = false;
		public FlipBookAnim			currentAnim { get; private set; }
		public int					currentAnimFrameIdx { get; private set; }
		public FlipBookAnim.AnimFrame				currentAnimFrame { get; private set; }

		[NonSerialized]
		public bool	enabled = true;


		//==================
		

		public float	normalizedTime
		{
			// Time over length; the setter clamps to 0..1, so 0.5 on a 2 s anim sets time to 1.
			get{ return time/animLength; }
			set{ time = Mathf.Clamp01(value) * animLength; }
		}

		public int	numKeyFrames { get{ return currentAnim != null ? currentAnim.frames.Length : 0; } }

		public float	animLength
		{
			get{ return currentAnim.animLength; }
		}

		public int lastAnimFrame
		{
			get{ return currentAnim.lastAnimFrame; }
		}

		public class Init
		{
			public GameObject				parent;
			public FlipBookAnims			flipBookAnims;

		}

		private	FlipBookAnims				flipBookAnims;
		private	GameObject					parent;
		public GameObject					spawnedObject { get; private set; }
		public Renderer						spawnedObjectRenderer { get; private set; }
		MeshFilter 							spawnedObjectMeshFilter;
		FlipBookAnim.BlendsFrom				doingBlend;
		bool 								firstUpdate = true;
		FlipBookAnim.AnimFrame				shownKeyFrame;



		//============
		// FUNCTIONS
		//============

		public Player( Init init )
		{
			parent = init.parent;
			flipBookAnims = init.flipBookAnims;

			Construct();
		}

		private Player(){}

		/// <summary>
		/// Returns false for an unknown name or an anim with no keyframes, leaving the current anim
		/// playing. Otherwise it restarts at time 0 and rate 1, using the anim's own loop flag when
		/// loop is undetermined.
		/// </summary>
		public bool	PlayAnim( string name, MathUtil.TriBool loop )
		{
			FlipBookAnim[]	anims = this.flipBookAnims.anims;
			FlipBookAnim	anim = null;

			for( int i=0; i<anims.Length; ++i )
			{
				if( anims[i].animName == name )
				{
					anim = anims[i];
					break;
				}
			}

			if( anim == null )
				return false;

			if( anim.frames.Length == 0 )
				return false;


			FlipBookAnim	prevAnim = this.currentAnim;

			this.currentAnim = anim;
			this.rate = 1;
			this.time = 0;
			if( loop.value == MathUtil.TriBool.EValue.Undetermined )
				this.loop = this.currentAnim.loop;
			else
				this.loop = (bool)loop;
				
			this.currentAnimFrameIdx = 0;
			this.currentAnimFrame = anim.frames[0];

			doingBlend = null;
			// A transition is used only when something was playing before and a built blend names
			// that previous anim.
			if( prevAnim != null && this.currentAnim.blendsFromAnims != null )
			{
				foreach( FlipBookAnim.BlendsFrom blendAnim in this.currentAnim.blendsFromAnims )
				{
					if( blendAnim.blendAnim == null )
						continue;
					
					if( blendAnim.blendAnim.frames.Length == 0 )
						continue;

					if( blendAnim.fromAnim == prevAnim.animName )
					{
						doingBlend = blendAnim;
						break;
					}
				}
			}

			
			return true;
		}

		public bool HasAnim( string name )
		{
			FlipBookAnim[]	anims = this.flipBookAnims.anims;

			for( int i=0; i<anims.Length; ++i )
			{
				if( anims[i].animName == name )
					return true;
			}

			return false;
		}


		public bool IsVisible()
		{
			return this.spawnedObjectRenderer ? this.spawnedObjectRenderer.isVisible : false;
		}

		public void Hide()
		{
			if( this.spawnedObjectRenderer )
				this.spawnedObjectRenderer.enabled = false;
		}

		

		/// <summary>
		/// Advances time, maps it to a frame number and picks the latest keyframe at or before that
		/// frame; during a transition it takes the keyframe from the blend anim instead.
		/// </summary>
		public void Update()
		{
			if( !this.enabled 
			|| this.currentAnim == null 
			|| this.numKeyFrames == 0
			|| !FlipBookAnimManager.s_enabled )
				return;

			FlipBookAnim.AnimFrame		prevKeyFrame ;
			{
				 prevKeyFrame = this.shownKeyFrame;
			}

			int	drawFrame;

			// Inc time,  and frame.
			{
				this.time += Time.deltaTime * this.rate;

				float	length = this.currentAnim.animLength;
				
				float	drawTime;
				// A non-looping anim holds on its last frame; a looping one wraps by modulo.
				if( this.loop == false && this.time > length )
				{
					this.time = length;
					drawTime = this.time;
				}
				else
				{
					drawTime = this.time % length;
				}
				
				// Example: a 1 s anim ending at frame 30, looping, at time 1.5 draws 0.5/1*30 =
				// frame 15.
				drawFrame = (int)(drawTime / length * this.lastAnimFrame);

				if( drawFrame <= this.currentAnim.frames[0].frame )
				{
					this.currentAnimFrame = this.currentAnim.frames[0];
					this.currentAnimFrameIdx = 0;
					
				}
				else
				{
					int	numKeyFrames = this.numKeyFrames;

					// Stops at the first keyframe past drawFrame; the one before it is shown.
					int	keyFrameIdx = 1;
					for( ; keyFrameIdx<numKeyFrames; ++keyFrameIdx )
					{
						if( drawFrame < this.currentAnim.frames[keyFrameIdx].frame )
							break;
					}
					this.currentAnimFrame = this.currentAnim.frames[keyFrameIdx-1];
					this.currentAnimFrameIdx = keyFrameIdx-1;
				}

			}

			FlipBookAnim.AnimFrame	keyFrame = this.currentAnimFrame;

			// If there is a blend anim.
			if( doingBlend != null )
			{
				// While time is under blendTime, the blend anim is indexed by the same drawFrame;
				// after that the blend is dropped.
				if( time < doingBlend.blendTime )
				{
					int	numKeyFrames = doingBlend.blendAnim.frames.Length;
					int	keyFrameIdx = 1;
					for( ; keyFrameIdx<numKeyFrames; ++keyFrameIdx )
					{
						if( drawFrame < doingBlend.blendAnim.frames[keyFrameIdx].frame )
							break;
					}

					keyFrame = doingBlend.blendAnim.frames[keyFrameIdx-1];
				}
				else
				{
					doingBlend = null;
				}
			}
			
			// If the frame to show has changed,  we do the update.
			if( firstUpdate || keyFrame != prevKeyFrame )
			{
				firstUpdate = false;
				this.shownKeyFrame = keyFrame;
				this.spawnedObjectMeshFilter.sharedMesh = keyFrame.mesh;
			}
		}

		public void	SetFlipBookAnims( FlipBookAnims anims )
		{
			this.flipBookAnims = anims;
		}

		//======



		private void Construct()
		{
			// Without anims no render object is made, and spawnedObject stays null.
			if( this.flipBookAnims.anims.Length > 0 )
			{
				this.spawnedObject = new GameObject("RenderObject");
				this.spawnedObject.transform.parent = this.parent.transform;
				this.spawnedObject.transform.position = this.parent.transform.position;
				this.spawnedObject.transform.rotation = this.parent.transform.rotation;
				this.spawnedObjectRenderer = this.spawnedObject.AddComponent<MeshRenderer>();
				this.spawnedObjectMeshFilter = this.spawnedObject.AddComponent<MeshFilter>();
			}
		}

	}



}
