/*
 * Builds the successor nodes for a lane-graph search toward a fixed end position. GenerateEdges
 * offers up to three kinds of moves: into each lane connected at this lane's end, across to a
 * sibling lane on a one-way roadway, and, at a dead end, back along the opposite lane of a
 * two-lane two-way roadway. Each child node gets the end position, a distance to it and every
 * lane-change setting from its parent. IsEqual decides which lanes count as the same node.
 */
using UnityEngine;
using System;

public class LaneNode : MGAlgorithm.GraphNode<MGAiLane>
{
    public bool canChangeLane = true;

    /// <summary>
    /// When useLaneChangeLimit is set, laneChanges (the lane indices crossed so far on this path)
    /// may not exceed laneChangeLimit.
    /// </summary>
    public bool useLaneChangeLimit;
    public int laneChangeLimit = 2;

    /// <summary>
    /// The search target, passed unchanged to every child node.
    /// </summary>
    Vector3 mEndPosition;

    /// <summary>
    /// Is 1 on nodes reached by a sideways lane change and 0 on nodes reached through a lane end or
    /// a turn back.
    /// </summary>
    public float enterLength;
    public bool canRevert;

    public int laneChanges;

    public LaneNode(float score, MGAiLane lane, Vector3 endPos) : base(score, lane)
    {
        mEndPosition = endPos;
    }

    public override void GenerateEdges()
    {
        for (int i = 0; i < data.connectedLanes.Count; i++)
        {
            var edge = new MGAlgorithm.GraphEdge<MGAiLane>();
            var nextLane = data.connectedLanes[i];
            // Lanes that are missing or have navigation turned off produce no edge.
            if (nextLane == null || !nextLane.isNavigationEnabled)
                continue;

            edge.length = data.linearSpline.Length;

            edge.startNode = this;

            float distanceToEnd = Vector3.Distance(nextLane.End, mEndPosition);

            // The score grows by this lane's length, 0.7 times the straight distance from the next
            // lane's end to the target, and the next lane's length: with length 50, score 100,
            // distance 200 and next length 30 the child scores 50 + 100 + 140 + 30 = 320.
            var branchScore = edge.length + score + (.7f) * distanceToEnd + nextLane.linearSpline.Length;

            LaneNode endNode = new LaneNode(branchScore, nextLane, mEndPosition);
            endNode.distFromTarget = distanceToEnd;
            endNode.canChangeLane = canChangeLane;

			endNode.useLaneChangeLimit = useLaneChangeLimit;
			endNode.laneChangeLimit = laneChangeLimit;
			endNode.laneChanges = laneChanges;
            endNode.enterLength = 0f;
            endNode.canRevert = canRevert;

            edge.endNode = endNode;

            outgoingEdges.Add(edge);
        }

        if(canChangeLane)
        {
            if(!useLaneChangeLimit || laneChanges < laneChangeLimit)
            {
                if(data.parentRoadway != null && !data.parentRoadway.bidirectional)
                {
                    for (int i = 0; i < data.parentRoadway.lanes.Count; i++)
                    {
                        var nextLane = data.parentRoadway.lanes[i];
                        if (nextLane == null || nextLane == data || !nextLane.isNavigationEnabled || (useLaneChangeLimit && laneChanges + Mathf.Abs(nextLane.laneIndex - data.laneIndex) > laneChangeLimit))
                            continue;

                        var edge = new MGAlgorithm.GraphEdge<MGAiLane>();
                        edge.length = 0f;
                        edge.startNode = this;

                        float distanceToEnd = Vector3.Distance(nextLane.End, mEndPosition);

                        // A sideways move keeps the parent's score and has zero edge length, so
                        // changing lane adds no cost here.
                        var branchScore = score;
                        LaneNode endNode = new LaneNode(branchScore, nextLane, mEndPosition);
                        endNode.distFromTarget = distanceToEnd;
                        endNode.enterLength = 1f;
                        endNode.canChangeLane = canChangeLane;
						endNode.useLaneChangeLimit = useLaneChangeLimit;
						endNode.laneChangeLimit = laneChangeLimit;
						endNode.laneChanges = laneChanges + Mathf.Abs(nextLane.laneIndex - data.laneIndex);
						endNode.canRevert = canRevert;
                        edge.endNode = endNode;

                        outgoingEdges.Add(edge);
                    }
                }
            }
		}

		// A turn back is only offered when this lane leads nowhere and the roadway has exactly two
		// lanes running in both directions.
		if(data.connectedLanes.Count == 0 && canRevert && data.parentRoadway != null && data.parentRoadway.bidirectional && data.parentRoadway.laneCount == 2)
		{
            // With two lanes, the other lane's index is simply the one that isn't this lane's.
            var nextLane = data.parentRoadway.lanes[data.laneIndex == 0 ? 1 : 0];
			if(nextLane != null && nextLane.isNavigationEnabled)
			{
				var edge = new MGAlgorithm.GraphEdge<MGAiLane>();
				edge.length = data.linearSpline.Length;
				edge.startNode = this;

				float distanceToEnd = Vector3.Distance(nextLane.End, mEndPosition);

				var branchScore = edge.length + score + (.7f) * distanceToEnd + nextLane.linearSpline.Length;

				LaneNode endNode = new LaneNode(branchScore, nextLane, mEndPosition);
				endNode.distFromTarget = distanceToEnd;
                endNode.enterLength = 0f;
                endNode.canChangeLane = canChangeLane;
				endNode.useLaneChangeLimit = useLaneChangeLimit;
				endNode.laneChangeLimit = laneChangeLimit;
				endNode.laneChanges = laneChanges + Mathf.Abs(nextLane.laneIndex - data.laneIndex);
				endNode.canRevert = canRevert;
				edge.endNode = endNode;

				outgoingEdges.Add(edge);
			}
		}
	}

	public override bool IsEqual(MGAlgorithm.GraphNode<MGAiLane> other)
	{
        // Two nodes count as equal when they hold the same lane, when their lanes share a roadway,
        // or when the lane centres are closer than 35 units.
        return other.data.Equals(data) || (other.data.parentRoadway != null && other.data.parentRoadway == data.parentRoadway) || Vector3.Distance(data.Center, other.data.Center) < 35f;
	}
}
