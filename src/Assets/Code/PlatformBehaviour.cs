/*
 * Updates the visuals of a Platform prop in a chain linked by next and previous handles.
 * updateVisuals stretches the strip object from this platform toward the next one and turns the
 * landing object to face the lower of its two neighbours. Update refreshes only when the entity id
 * and the current tick agree modulo 12, which spreads platforms across ticks. resetVisualisation
 * also refreshes both neighbours, because their strips and landings read this platform's position.
 */
using System;
using UnityEngine;
public class PlatformBehaviour : PropBehaviour
{
    public GameObject strip;
    public GameObject landing;

    public PlatformBehaviour() : base(PropPrototypeId.Platform) { }

    new public void Update()
    {
        ulong period = 12;
        // For example, entity id 25 gives 25 % 12 = 1, so this platform refreshes on ticks 1, 13,
        // 25 and so on.
        if (EntityId.ToULong(gameObject.GetEntityId()) % period != PiperMain.p.game.world.data.currentTick % period)
        {
            return;
        }
        updateVisuals();
    }

    unsafe private Prop* tryGetPlatform(PropHandle handle)
    {
        return PiperMain.p.game.world.tryGet(handle, PropPrototypeId.Platform);
    }

    override unsafe public void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        updateVisuals();

        // Neighbours' strips depend on this platform: refresh both neighbours too.
        Prop* thisPlatform = tryGetPlatform(propHandle);
        PlatformBehaviour next = PiperMain.p.game.syncer.propSyncer.tryGet(thisPlatform->data.platform.next) as PlatformBehaviour;
        PlatformBehaviour prev = PiperMain.p.game.syncer.propSyncer.tryGet(thisPlatform->data.platform.previous) as PlatformBehaviour;
        if (next != null) next.updateVisuals();
        if (prev != null) prev.updateVisuals();
    }

    unsafe private void updateVisuals()
    {
        // Lowest-height or matching platform: Returns nullptr if both are nullptr. Asserted to be non-null at the call-site.
        Prop* getLowerPlatform(Prop* o, Prop* p)
        {
            // On equal heights the second argument is returned.
            if (o == null) return p;
            if (p == null) return o;
            if (o->position.y < p->position.y) return o;
            return p;
        }

        Prop* myPlatform = null;
        Prop* nextPlatform = null;
        Prop* prev = null;
        Prop* nextnext = null;

        myPlatform = tryGetPlatform(this.propHandle);
        if (myPlatform != null)
        {
            prev = tryGetPlatform(myPlatform->data.platform.previous);
            nextPlatform = tryGetPlatform(myPlatform->data.platform.next);
            if (nextPlatform != null)
            {
                nextnext = tryGetPlatform(nextPlatform->data.platform.next);
            }
        }

        // strip
        if (myPlatform == null || nextPlatform == null)
        {
            strip.SetActive(false);
        }
        // landing point
        if (myPlatform == null || (nextPlatform == null && prev == null))
        {
            return;
        }

        // Execution reaches this point only when next or prev exists, so the assert holds.
        var lowerPlatform = getLowerPlatform(nextPlatform, prev);
        SUtil.ReleaseAssert(lowerPlatform != null);

        if (nextPlatform != null)
        {
            // getLowerPlatform returns this platform only when it is strictly lower than the
            // platform after next, or when there is none; in that case the strip end at the next
            // platform pulls back 0.9 instead of 0.5.
            var next_lower_platform = getLowerPlatform(myPlatform, nextnext);
            Vector3 websCarPos = nextPlatform->position;
            Vector3 myPos = myPlatform->position;
            //Shortening the strip to prevent it floating on top of the platform
            float carShorten = 0.5f;
            float myShorten = 0.5f;
            // diff points horizontally from the next platform toward this one, and diff2 points
            // the other way; y is zeroed so that shortening only moves the ends horizontally.
            Vector3 diff = myPlatform->position - nextPlatform->position;
            diff.y = 0;
            diff.Normalize();
            Vector3 diff2 = nextPlatform->position - myPlatform->position;
            diff2.y = 0;
            diff2.Normalize();
            if (next_lower_platform == myPlatform)
            {
                carShorten = 0.9f;
            }
            if (lowerPlatform == nextPlatform)
            {
                myShorten = 0.9f;
            }
            websCarPos += diff * carShorten;
            myPos += diff2 * myShorten;

            strip.SetActive(true);
            strip.transform.position = myPos;
            strip.transform.LookAt(websCarPos);

            // LookAt aligned local z with the span, so the z scale is set to the distance between
            // the two shortened ends.
            strip.transform.localScale = new Vector3(1f, 1f, Vector3.Distance(myPos, websCarPos));
        }

        Quaternion rotation = Quaternion.LookRotation(lowerPlatform->position - myPlatform->position);
        // Only the yaw is replaced, so the landing keeps its own pitch and roll.
        Vector3 euler = landing.transform.eulerAngles;
        euler.y = rotation.eulerAngles.y;
        landing.transform.eulerAngles = euler;
    }
}
