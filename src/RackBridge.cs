/*
 * Plans pipes between two rows of rack connection points and lists the plan's pipes for preview
 * and queueing. Candidates come either from an existing rack's free points (freeConnectors) or
 * from positions of a rack the placer has yet to build (plannedConnectors). build pairs the two
 * rows by every window and direction, drops plans whose pipes come too close, and ranks the rest.
 * Preview draws the chosen plan as tinted holograms, and dispatch queues only the pairs marked
 * clear.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bridging of two connector racks: one pipe per pair of free connections, matched in order. Plans are queued through
/// inputActionManager.addPipe.
/// </summary>
public static class RackBridge {
	public struct Candidate {
		public bool isPlanned;              // false: existing free connection; true: will exist once a placer-planned rack is built
		public ConnectionPointHandle handle; // valid when !isPlanned
		public ConnectionPointNetworkIdentifier plannedId; // valid when isPlanned
		/// <summary>
		/// World position, used for pipe length, the crossing test, placement checks on planned
		/// ends and the preview.
		/// </summary>
		public Vector3 position;
	}

	public struct Pair {
		public Candidate from;
		public Candidate to;
		/// <summary>
		/// Result of isClear; only clear pairs add to cost, get queued by dispatch and are drawn
		/// with the good material.
		/// </summary>
		public bool clear;
	}

	public class Plan {
		public List<Pair> pairs = new List<Pair>();
		/// <summary>
		/// Number of pairs that are not clear; totalLength below still includes their lengths.
		/// </summary>
		public int blocked;
		public float totalLength;
		/// <summary>
		/// Set by build only when no usable plan exists; a plan that has pairs keeps this empty.
		/// </summary>
		public string error = "";

		public int clearCount => pairs.Count - blocked;

		/// <summary>
		/// Rounds each clear pipe's length up separately: lengths 2.1 and 3.0 cost 3 + 3 = 6, and
		/// blocked pairs add nothing.
		/// </summary>
		public int cost() {
			int total = 0;
			foreach (Pair p in pairs)
				if (p.clear) total += Mathf.CeilToInt(Vector3.Distance(p.from.position, p.to.position));
			return total;
		}
	}

	/// <summary>An existing rack's free connections, in rack order.</summary>
	public static unsafe List<Candidate> freeConnectors(World world, Prop* rack) {
		List<Candidate> candidates = new List<Candidate>();
		// At most one candidate per active node, the first free point; nodes with none are
		// skipped, so list indices need not match node indices.
		for (int i = 0; i < (*rack).data.connectorRack.activeCount; i++) {
			ConnectionPointHandle free = RackConnectorCollider.firstFreePoint(world, world.get((*rack).getNode(i)));
			if (free != ConnectionPointHandle.Null)
				candidates.Add(new Candidate { handle = free, position = (*world.get(free)).getPosition(world) });
		}
		return candidates;
	}

	/// <summary>A to-be-built rack's connections, from the placer's transforms.</summary>
	public static List<Candidate> plannedConnectors(PropPrototypeId id, Vector3 near, Quaternion rotation, Vector3 far, int count) {
		List<Candidate> candidates = new List<Candidate>(count);
		List<Vector3> positions = ConnectorRacks.connectorPositions(id, near, rotation, far, count);
		for (int i = 0; i < count; i++) {
			// A planned point is named by prototype, near position cast to Vec3f, node index i and
			// connection 0. This must match the identity the built rack's points get, or queued
			// pipes will not resolve.
			ConnectionPointNetworkIdentifier plannedId = new ConnectionPointNetworkIdentifier {
				nodeNetworkIdentifier = new NodeNetworkIdentifier {
					propNetworkIdentifier = new PropNetworkIdentifier { propPrototypeId = id, position = (Vec3f)near },
					nodeIndex = i,
				},
				connectionIndex = 0,
			};
			candidates.Add(new Candidate { isPlanned = true, plannedId = plannedId, position = positions[i] });
		}
		return candidates;
	}

	/// <summary>
	/// Pairs the shorter row against every window of the longer one, forward and reversed. Plans whose pipes cross are skipped; of the
	/// rest, the one with the fewest blocked pipes wins, then the shortest total length.
	/// </summary>
	public static Plan build(World world, List<Candidate> a, List<Candidate> b, PipeType pipeType, float maxPipeLength) {
		Plan bestPlan = new Plan();
		if (a.Count == 0 || b.Count == 0) {
			bestPlan.error = "No free connections to bridge";
			return bestPlan;
		}

		// Equal counts make a the short row.
		bool aIsShort = a.Count <= b.Count;
		List<Candidate> shortRow = aIsShort ? a : b;
		List<Candidate> longRow = aIsShort ? b : a;

		// The main camera's position is passed to the placement check as the viewer.
		Vector3 viewer = Camera.main.transform.position;
		// Each index pair is checked once, whatever the window offset or orientation.
		Dictionary<(int, int), bool> clearCache = new Dictionary<(int, int), bool>();
		// The radius of the chosen pipe type serves as the distance below which two planned pipes
		// count as crossing.
		float pipeRadius = Constants.pipeTypeRadii[pipeType];
		bool anyValid = false;
		bool anyCrossing = false;

		for (int orientation = 0; orientation < 2; orientation++) {
			// Slides the short row along the long one: with 2 and 4 candidates the offsets are 0,
			// 1 and 2, and with both directions that gives 6 plans.
			for (int offset = 0; offset <= longRow.Count - shortRow.Count; offset++) {
				Plan plan = new Plan();
				for (int k = 0; k < shortRow.Count; k++) {
					// Reversed direction walks the window backwards: offset 1, short count 2 maps
					// k=0 to j=2 and k=1 to j=1.
					int j = offset + (orientation == 1 ? shortRow.Count - 1 - k : k);
					// from always comes from list a and to from list b, whichever row is shorter.
					Candidate one = aIsShort ? shortRow[k] : longRow[j];
					Candidate two = aIsShort ? longRow[j] : shortRow[k];
					if (!clearCache.TryGetValue((k, j), out bool clear)) {
						clear = isClear(world, one, two, pipeType, viewer, maxPipeLength);
						clearCache[(k, j)] = clear;
					}
					plan.pairs.Add(new Pair { from = one, to = two, clear = clear });
					plan.totalLength += Vector3.Distance(one.position, two.position);
					if (!clear)
						plan.blocked++;
				}
				// A plan with any crossing is dropped whole, however many of its pipes are clear.
				if (pipesCross(plan, pipeRadius)) {
					anyCrossing = true;
					continue;
				}
				// The first non-crossing plan is taken; later ones replace it only with fewer
				// blocked pipes, or the same number and a shorter total length.
				if (!anyValid || plan.blocked < bestPlan.blocked || (plan.blocked == bestPlan.blocked && plan.totalLength < bestPlan.totalLength)) {
					bestPlan = plan;
					anyValid = true;
				}
			}
		}

		// With no valid plan, bestPlan is still the empty initial Plan, now carrying the error.
		if (!anyValid)
			bestPlan.error = anyCrossing ? "Pipes would cross" : "No free connections to bridge";
		return bestPlan;
	}

	/// <summary>
	/// Compares every two pipes in the plan, so the cost grows with the square of the pair count.
	/// </summary>
	static bool pipesCross(Plan plan, float pipeRadius) {
		for (int i = 0; i < plan.pairs.Count; i++)
			for (int j = i + 1; j < plan.pairs.Count; j++)
				if (segmentDistance(plan.pairs[i].from.position, plan.pairs[i].to.position, plan.pairs[j].from.position, plan.pairs[j].to.position) < pipeRadius)
					return true;
		return false;
	}

	/// <summary>Closest approach between two segments.</summary>
	static float segmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2) {
		const float eps = 1e-8f;
		Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
		float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
		float s, t;
		// Segments shorter than eps are treated as points, which avoids dividing by a near-zero
		// length.
		if (a <= eps && e <= eps) {
			s = t = 0f;
		} else if (a <= eps) {
			s = 0f;
			t = Mathf.Clamp01(f / e);
		} else {
			float c = Vector3.Dot(d1, r);
			if (e <= eps) {
				t = 0f;
				s = Mathf.Clamp01(-c / a);
			} else {
				float b = Vector3.Dot(d1, d2);
				float denom = a * e - b * b;
				// Near-parallel segments make denom almost zero, so s starts at 0 and t is solved
				// from it.
				s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
				t = (b * s + f) / e;
				if (t < 0f) {
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				} else if (t > 1f) {
					t = 1f;
					s = Mathf.Clamp01((b - c) / a);
				}
			}
		}
		return (p1 + d1 * s - (p2 + d2 * t)).magnitude;
	}

	/// <summary>Runs the stock pipe-placement check on the pair; two planned ends always count as clear.</summary>
	static unsafe bool isClear(World world, Candidate from, Candidate to, PipeType pipeType, Vector3 viewer, float maxPipeLength) {
		if (from.isPlanned && to.isPlanned)
			return true;
		if (from.isPlanned)
			return CanPlacePipe.Check(from.position, pipeType, world.get(to.handle), viewer, 1000f, maxPipeLength).canPlace;
		if (to.isPlanned)
			return CanPlacePipe.Check(to.position, pipeType, world.get(from.handle), viewer, 1000f, maxPipeLength).canPlace;
		return CanPlacePipe.Check(world.get(from.handle), world.get(to.handle), viewer, 1000f, maxPipeLength).canPlace;
	}

	static unsafe PipeTargetNetworkIdentifier target(World world, Candidate candidate) {
		if (!candidate.isPlanned)
			return (PipeTargetNetworkIdentifier)world.get(candidate.handle);
		// A planned end is sent as an existing-point target that carries its planned identifier.
		return new PipeTargetNetworkIdentifier {
			isExistingPoint = true,
			u = new PipeTargetNetworkIdentifierUnion { connectionPoint = candidate.plannedId },
		};
	}

	/// <summary>Queues the plan's clear pipes through the stock dispatch.</summary>
	public static void dispatch(World world, Plan plan) {
		// Pairs are queued in plan order; blocked pairs are left out.
		foreach (Pair pair in plan.pairs) {
			if (!pair.clear)
				continue;
			PiperMain.p.game.inputActionManager.addPipe(target(world, pair.from), target(world, pair.to));
		}
	}

	/// <summary>Pooled hologram pipes previewing a plan, each tinted by whether its pipe is clear.</summary>
	public class Preview {
		readonly FakePipeBody[] _pool;
		readonly Material _good;
		readonly Material _bad;

		public Preview(GameObject pipeHologramPrefab, Material good, Material bad, int size) {
			_good = good;
			_bad = bad;
			// The pool size is fixed here; show draws at most this many pipes.
			_pool = new FakePipeBody[size];
			for (int i = 0; i < size; i++) {
				_pool[i] = Object.Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();
				// Starts each body in the same state that hide leaves it in.
				_pool[i].invalidate();
				_pool[i].refreshMesh();
			}
		}

		public void show(Plan plan, float pipeRadius) {
			for (int i = 0; i < plan.pairs.Count && i < _pool.Length; i++) {
				Pair pair = plan.pairs[i];
				FakePipeBody body = _pool[i];
				// pipeScale is the diameter, twice the radius.
				body.pipeScale = pipeRadius * 2f;
				body.fromPos = pair.from.position;
				body.toPos = pair.to.position;
				body.refreshMesh();
				body.pipeMesh.GetComponent<MeshRenderer>().material = pair.clear ? _good : _bad;
			}
			// Clears pool entries left over from a larger earlier plan; if the plan had more pairs
			// than the pool holds, the extra pairs are simply not drawn.
			hide(plan.pairs.Count);
		}

		public void hide(int fromIndex = 0) {
			for (int i = fromIndex; i < _pool.Length; i++) {
				_pool[i].invalidate();
				_pool[i].refreshMesh();
			}
		}
	}
}
