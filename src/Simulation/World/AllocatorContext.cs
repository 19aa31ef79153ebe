// The allocating player and its next generation per slab kind; one instance is handed to many allocate calls.
// InputAction carries .data so that every machine applying an action allocates the same handles.
public class AllocatorContext {
    public AllocatorContextData data;
}
