/*
 * Holds generic search and clustering routines plus the data types they work on. GetShortestPath
 * walks GraphNode subclasses greedily: each visited node builds its own outgoing edges, and the
 * chosen edge is recorded on the node it reaches, so a path is read back by following those edges
 * toward the start. TreeMergeClustering groups DatasetItem positions into Cluster objects by
 * nearest-member distance, then merges clusters repeatedly. DBScanClustering wraps items in
 * DbscanPoint records that carry visit and cluster-id state, which RegionQuery and ExpandCluster
 * update in place before the labelled points are grouped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MGAlgorithm 
{
	/// <summary>
	/// Cluster ids used by the DBSCAN routines; real clusters are numbered from 1 upward, so zero
	/// and negative values mark points outside any cluster.
	/// </summary>
	public enum ClusterIds
	{
		UNCLASSIFIED = 0,
		NOISE = -1
	}
	
	// GRAPH SEARCH

	public static void GetShortestPath<T> (List<GraphEdge<T>> outputPathList, GraphNode<T> start, GraphNode<T> end, int maxIterations,
	                                       bool returnBestPath = true, List<GraphEdge<T>> edgeCacheList = null, List<GraphNode<T>> dataCacheList = null)
		where T : class
	{
		// This is the frontier of untraversed edges, and it is not cleared between iterations, so
		// edges found at earlier nodes stay candidates and the search is greedy best-first over
		// every discovered edge. Passing edgeCacheList and dataCacheList reuses those lists across
		// calls; they are cleared first.
		List<GraphEdge<T>> edges;

		if (edgeCacheList == null)
			edges = new List<GraphEdge<T>> ();
		else
		{
			edges = edgeCacheList;
			edges.Clear();
		}
		
		List<GraphNode<T>> checkedData;
		
		if (dataCacheList == null)
			checkedData = new List<GraphNode<T>> ();
		else
		{
			checkedData = dataCacheList;
			checkedData.Clear();
		}
		
		outputPathList.Clear ();
		
		int iterationCounter = 0;

		GraphNode<T> currData = start;

		// Each pass visits one node, and the loop stops on reaching end or after maxIterations
		// nodes. If start already equals end, no node is visited.
		while (!currData.IsEqual (end) && iterationCounter < maxIterations)
		{
			checkedData.Add (currData);
			// Subclasses fill outgoingEdges here; the search then reads score on the edge end
			// nodes and distFromTarget on visited nodes.
			currData.GenerateEdges ();

			// filter valid edges from the current node
			for (int i = 0; i < currData.outgoingEdges.Count; i ++)
			{
				GraphEdge<T> edge = currData.outgoingEdges[i];

				// check if the node has been traversed before 

				int dataIdx = -1;

				for (int j = 0; j < checkedData.Count; j ++)
				{
					var data = checkedData[j];

					// The visited check compares data by reference (T is a class), not via
					// IsEqual, so two nodes wrapping the same data object count as one.
					if (data.data == edge.endNode.data)
					{
						dataIdx = j;
						break;
					}
				}

				if (dataIdx < 0)
					edges.Add (edge);
			}

			// dead end, no other path to the goal
			if (edges.Count == 0)
			{
				// When the frontier is empty and returnBestPath is set, the partial path to the
				// visited node with the smallest distFromTarget is returned; otherwise
				// outputPathList stays empty.
				if (returnBestPath)
				{
					float minDist = float.MaxValue;
					
					// do not force redirection
					GraphNode<T> shortestPathCheckedData = null;
					
					for (int i = 0; i < checkedData.Count; i ++)
					{
						var data = checkedData[i];
						
						if (data.distFromTarget < minDist)
						{
							minDist = data.distFromTarget;
							
							shortestPathCheckedData = data;
						}
					}
					
					shortestPathCheckedData.GetPathRecursively (outputPathList);
				}

				return;
			}

			// find the least cost edge, score only

			GraphEdge<T> selectedEdge = edges[0];
			// Picks the frontier edge whose end node has the lowest score, and the strict
			// less-than keeps the earliest edge on ties; for example, end scores 5, 3, 3 select
			// the second edge. Every frontier edge leading to that same data is then dropped.
			currData = selectedEdge.endNode;

			for (int i = 1; i < edges.Count; i ++)
			{
				var edge = edges[i];

				if (edge.endNode.score < currData.score)
				{
					selectedEdge = edge;
					currData = selectedEdge.endNode;
				}
			}

			// set the endpoint parent node to the edge
			currData.pathEdge = selectedEdge;

			// remove next nodes from the edge list if they have been traversed before

			for (int i = edges.Count - 1; i > -1; i --)
				if (edges[i].endNode.data == selectedEdge.endNode.data)
					edges.RemoveAt(i);

			iterationCounter ++;
		}

		// On success the path is read back from end; after running out of iterations, the visited
		// node with the smallest distFromTarget supplies a best-effort path.
		if (currData.IsEqual (end))
		{
			currData.GetPathRecursively (outputPathList);
		}
		else if (returnBestPath && checkedData.Count > 0)
		{
			checkedData.OrderBy (data => data.distFromTarget).First ().GetPathRecursively (outputPathList);
		}
	}

	// MARCHING CLUSTERING
	public static List<Cluster<T>> TreeMergeClustering<T>(List<DatasetItem<T>> objects, float maxDistToMerge, int maxMergeIterations = 100) 
	{
		// Clustering is single-linkage on full 3D positions: an item or cluster joins another when
		// its nearest member is closer than maxDistToMerge. The first pass puts each item in the
		// first qualifying cluster in list order, so results depend on input order.
		List<Cluster<T>> clusters = new List<Cluster<T>> ();

		// MERGE OBJECTS TO CLUSTERS

		for (int i = 0; i < objects.Count; i ++)
		{
			DatasetItem<T> item = objects[i];

			bool foundCluster = false;

			for (int j = 0; j < clusters.Count; j ++)
			{
				var cluster = clusters[j];

				float dist = cluster.DistanceFromCluster(item.Position);

				if (dist < maxDistToMerge)
				{
					cluster.AddObject (item);
					foundCluster = true;
					break;
				}
			}

			if (!foundCluster)
			{
				Cluster<T> newCluster = new Cluster<T> ();
				newCluster.AddObject (item);

				clusters.Add (newCluster);
			}
		}

		// MERGE CLUSTERS

		int mergeActionCount = 1000;

		int mergeIteration = 0;

		// mergeActionCount starts nonzero only to enter the loop; passes then repeat until one
		// merges nothing or maxMergeIterations passes have run.
		while (mergeActionCount > 0 && mergeIteration < maxMergeIterations)
		{
			mergeActionCount = 0;

			for (int i = 0; i < clusters.Count - 1; i ++)
			{
				Cluster<T> cluster = clusters[i];

				for (int j = i + 1; j < clusters.Count; j ++)
				{
					var otherCluster = clusters[j];

					float dist = cluster.DistanceFromCluster(otherCluster);

					if (dist < maxDistToMerge)
					{
						// Index j is removed before i because j > i, so i still points at the same
						// cluster. The merged cluster replaces slot i, and j is decremented so the
						// cluster that slid into slot j is tested too. For example, with A, B, C
						// where A and B merge, the list becomes AB, C and C is then checked
						// against AB.
						clusters.RemoveAt(j);
						clusters.RemoveAt(i);

						clusters.Insert(i, Cluster<T>.MergeClusters (cluster, otherCluster));
						cluster = clusters[i];

						mergeActionCount ++;

						j --;
					}
				}
			}

			mergeIteration ++;
		}

		return clusters;
	}

	// DBSCAN CLUSTERING

	public static HashSet<DatasetItem<T>[]> DBScanClustering <T> (DatasetItem<T>[] allPoints, float epsilon, int minPts) 
	{
		// Each item gets a fresh wrapper, so labels from earlier calls never carry over.
		DbscanPoint<T>[] points = allPoints.Select(x => new DbscanPoint<T>(x)).ToArray();

		int clusterId = 0;

		for (int i = 0; i < points.Length; i++)
		{
			var point = points[i];

			if (point.IsVisited)
				continue;
				
			point.IsVisited = true;

			DbscanPoint<T>[] neighborPts = null;
			
			RegionQuery(points, point.ClusterPoint, epsilon, out neighborPts);

			// The neighbourhood includes the point itself, so minPts counts it. A point marked
			// noise here can still become a border point when a later cluster expands over it.
			if (neighborPts.Length < minPts)
			{
				point.ClusterId = (int)ClusterIds.NOISE;
			}
			else
			{
				// The id is incremented before use, so the first cluster is 1 and stays distinct
				// from UNCLASSIFIED and NOISE.
				clusterId++;
				ExpandCluster(points, point, neighborPts, clusterId, epsilon, minPts);
			}
		}

		// Only points with a positive id are grouped, so noise is dropped and each cluster becomes
		// one array. The HashSet compares arrays by reference, so every group is kept.
		return new HashSet<DatasetItem<T>[]>(points
		                                     .Where(x => x.ClusterId > 0)
		                                     .GroupBy(x => x.ClusterId, x => x)
		                                     .Select(x => x.Select(y => y.ClusterPoint).ToArray()));
	}
	
	/// <summary>
	/// Grows cluster clusterId from core point p. neighborPts acts as a queue: when a newly visited
	/// neighbour is itself a core point, its neighbours are appended with Union, which keeps the
	/// existing order and skips wrappers already present, and the loop condition rereads the
	/// growing Length. Points already in another cluster keep their id.
	/// </summary>
	private static void ExpandCluster <T>(DbscanPoint<T>[] allPoints, DbscanPoint<T> p, DbscanPoint<T>[] neighborPts, int clusterId, float epsilon, int minPts)
	{
		p.ClusterId = clusterId;

		for (int i = 0; i < neighborPts.Length; i ++)
		{
			var point = neighborPts[i];

			if (!point.IsVisited)
			{
				point.IsVisited = true;

				DbscanPoint<T>[] newNeighborPts = null;
				
				RegionQuery(allPoints, point.ClusterPoint, epsilon, out newNeighborPts);

				if (newNeighborPts.Length >= minPts)
				{
					neighborPts = neighborPts.Union(newNeighborPts).ToArray();
				}
			}

			if (point.ClusterId == (int)ClusterIds.UNCLASSIFIED || point.ClusterId == (int)ClusterIds.NOISE)
			{
				point.ClusterId = clusterId;
			}
		}
	}
	
	/// <summary>
	/// Linear scan using DatasetItem.Distance, so a full DBScanClustering run costs roughly n
	/// squared distance checks.
	/// </summary>
	private static void RegionQuery <T>(DbscanPoint<T>[] allPoints, DatasetItem<T> p, float epsilon, out DbscanPoint<T>[] neighborPts)
	{
		neighborPts = allPoints.Where(x => p.Distance(x.ClusterPoint) <= epsilon).ToArray();
	}


	// DATA STRUCTURES

	public class GraphEdge<T>
	{
		public GraphNode<T> startNode, endNode;
		
		public float length;
	}
	
	/// <summary>
	/// Base node for GetShortestPath: subclasses supply edges, and the search writes pathEdge and
	/// reads score and distFromTarget.
	/// </summary>
	public abstract class GraphNode<T>
	{
		public GraphNode (float score, T data)
		{
			this.score = score;
			this.data = data;
		}

		public abstract void GenerateEdges ();

		public float score, distFromTarget;

		public T data;

		public List<GraphEdge<T>> outgoingEdges = new List<GraphEdge<T>> ();

		/// <summary>
		/// Edge by which the search reached this node; following startNode through these edges
		/// leads back toward the start.
		/// </summary>
		public GraphEdge<T> pathEdge;

		// UTILS

		public virtual bool IsEqual (GraphNode<T> other)
		{
			// Uses data.Equals, unlike the reference comparison inside GetShortestPath.
			return other.data.Equals(data);
		}

		/// <summary>
		/// Appends edges from this node back to the start without clearing result, so the list runs
		/// goal-first. If result is still empty, a self-edge of length 100 is added, so callers
		/// always get at least one edge.
		/// </summary>
		public void GetPathRecursively (List<GraphEdge<T>> result)
		{
			GraphNode<T> currNode = this;

			while (currNode.pathEdge != null)
			{
				result.Add (currNode.pathEdge);
				currNode = currNode.pathEdge.startNode;
			}

			if (result.Count == 0)
			{
				GraphEdge<T> selfEdge = new GraphEdge<T> ();

				selfEdge.startNode = this;
				selfEdge.endNode = this;
				selfEdge.length = 100f;

				result.Add (selfEdge);
			}
		}
	}
	
	public class DatasetItem<T>
	{
		public Vector3 Position;
		
		public float CylinderRadius;

		public T Object;

		public Transform Transform;
		
		public DatasetItem (Vector3 vec, T obj, Transform t, float radius = 0f) 
		{
			Position = vec;
			Object = obj;
			CylinderRadius = radius;
			Transform = t;
		}
		
		public float Distance(DatasetItem<T> other)
		{
			// Gap between two items in the horizontal plane: the distance between their xz()
			// projections minus both radii, so overlapping items give a negative value. For
			// example, centres 5 apart with radii 1 and 1.5 give 2.5.
			return Vector2.Distance(Position.xz(), other.Position.xz()) - CylinderRadius - other.CylinderRadius;
		}
	}
	
    public class Cluster <T>
    {
		/// <summary>
		/// Center and Size are computed lazily and cached; mParamsComputed marks the cache valid,
		/// and AddObject and RemoveObject clear it.
		/// </summary>
		private Vector3 mClusterSize, mCenter;

		private bool mParamsComputed;

		private List<DatasetItem<T>> mClusteredObjects = new List<DatasetItem<T>> ();

		public Cluster () {}

		public Cluster (List<DatasetItem<T>> objects)
        {
			mClusteredObjects.AddRange(objects.ToArray());
        }
		
		public Vector3 Size
		{
			get
			{
				if (mParamsComputed)
					return mClusterSize;

				ComputeParams();

				return mClusterSize;
			}
		}
		
		public Vector3 Center 
		{ 
			get
			{
				if (mParamsComputed)
					return mCenter;

				ComputeParams();
				
				return mCenter;
			}
		}
		
		public int Count { get { return mClusteredObjects.Count; } }

		/// <summary>
		/// Returns the internal list itself, and changes made through it do not clear
		/// mParamsComputed.
		/// </summary>
		public List<DatasetItem<T>> ObjectsInCluster 
		{ 
			get 
			{ 
				return mClusteredObjects;
			} 
		}

		/// <summary>
		/// Center is the mean position and Size is the extent of the axis-aligned bounds. For
		/// example, positions (0,0,0) and (2,0,4) give Center (1,0,2) and Size (2,0,4). An empty
		/// cluster yields zero for both.
		/// </summary>
		private void ComputeParams ()
		{
			mClusterSize = Vector3.zero;
			mCenter = Vector3.zero;

			// safety
			if (mClusteredObjects.Count == 0)
			{
				mParamsComputed = true;

				return;
			}

			Vector3 clusterMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 clusterMax = new Vector3 (float.MinValue, float.MinValue, float.MinValue);
			
			for (int i = 0; i < mClusteredObjects.Count; i ++)
			{
				var clusteredObject = mClusteredObjects[i];

				Vector3 localPos = clusteredObject.Position;
				
				mCenter += localPos;

				if (localPos.x < clusterMin.x)
					clusterMin.x = localPos.x;

				if (localPos.y < clusterMin.y)
					clusterMin.y = localPos.y;

				if (localPos.z < clusterMin.z)
					clusterMin.z = localPos.z;

				if (localPos.x > clusterMax.x)
					clusterMax.x = localPos.x;
				
				if (localPos.y > clusterMax.y)
					clusterMax.y = localPos.y;
				
				if (localPos.z > clusterMax.z)
					clusterMax.z = localPos.z;
			}

			mCenter /= mClusteredObjects.Count;

			mClusterSize = clusterMax - clusterMin;

			mParamsComputed = true;
		}
		
		public void AddObject (DatasetItem<T> obj)
		{
			mClusteredObjects.Add(obj);
			mParamsComputed = false;
		}
		
		public void RemoveObject (DatasetItem<T> obj)
		{
			mClusteredObjects.Remove(obj);
			mParamsComputed = false;
		}

		public float DistanceFromCluster (Vector3 pos)
		{
			// Nearest-member distance in 3D; an empty cluster returns float.MaxValue, so it never
			// falls under a merge threshold.
			float dist = float.MaxValue;
			
			for (int i = 0; i < mClusteredObjects.Count; i ++)
			{
				var obj = mClusteredObjects[i];
				float currDist = Vector3.Distance(obj.Position, pos);
				
				if (currDist < dist)
					dist = currDist;
			}

			return dist;
		}

		/// <summary>
		/// Single-linkage distance: the closest pair across both clusters, found by checking every
		/// pair.
		/// </summary>
		public float DistanceFromCluster (Cluster<T> other)
		{
			float dist = float.MaxValue;

			for (int i = 0; i < mClusteredObjects.Count; i ++)
			{
				for (int j = 0; j < other.mClusteredObjects.Count; j ++)
				{
					var obj = mClusteredObjects[i];
					var otherObj = other.mClusteredObjects[j];
					
					float currDist = Vector3.Distance(obj.Position, otherObj.Position);
					
					if (currDist < dist)
						dist = currDist;
				}
			}
			
			return dist;
		}

		public float DistanceFromCenter (Vector3 pos)
		{
			return (Center - pos).magnitude;
		}
		
		/// <summary>
		/// Builds a new cluster from both member lists in order; c1 and c2 themselves are left
		/// unchanged.
		/// </summary>
		public static Cluster<T> MergeClusters(Cluster<T> c1, Cluster<T> c2)
		{
			List<DatasetItem<T>> mergedList = new List<DatasetItem<T>> ();
			
			mergedList.AddRange(c1.mClusteredObjects);
			mergedList.AddRange(c2.mClusteredObjects);
			
			return new Cluster<T>(mergedList);
		}
	}
	
	public class DataScorePair<T> where T : class
	{
		public DataScorePair(T data, float score)
		{
			this.data = data;
			this.score = score;
		}
		
		public T data;
		
		public float score;
		
		public bool HasData(T data)
		{
			return data.Equals(this.data);
		}
	}
	
	/// <summary>
	/// Mutable per-call DBSCAN state around one item; it does not override equality, so Union in
	/// ExpandCluster matches wrappers by reference.
	/// </summary>
	public class DbscanPoint <T>
	{ 
		public bool IsVisited;
		
		public DatasetItem<T> ClusterPoint;
		
		public int ClusterId;

		public DbscanPoint (DatasetItem<T> x)
		{
			ClusterPoint = x;

			IsVisited = false;

			ClusterId = (int)ClusterIds.UNCLASSIFIED;
		}
	}
}
