/*
 * Gathers line segments between connection points for a frame and draws them all with one indirect
 * procedural draw. Call start to clear the list, strokeLineWorld once per segment, then end inside
 * a render graph raster pass to upload and draw. Each instance is two triangles that the shader
 * builds from posA and posB. The per-instance GPU buffer grows with the list's capacity and is
 * reused across frames; Dispose frees both buffers and the material.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering.RenderGraphModule;

public class LinesBatch : IDisposable
{
	private Material material;
	private readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
	
	private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
	private List<PerInstanceData> perInstanceDataList = new();
	/// <summary>
	/// Tracks the GPU buffer's size apart from the list; the buffer is only ever replaced by a
	/// larger one and never shrinks.
	/// </summary>
	private int perInstanceBufferCapacity = 0;
	private GraphicsBuffer? perInstanceBuffer = null;
	
	private GraphicsBuffer bufferWithArgs;
	private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
	
	// Not part of PerInstanceData's layout: lineWidthInPx is a scalar material property, so it's
	// bound once per batch rather than buffered per-segment, unlike posA/posB/color.
	private float currentLineWidthInPx = -1f;
	
	public float lineWidthInPx = 5f;

	public LinesBatch()
	{
		Shader shader = Shader.Find("Custom/LineShader");
		material = new Material(shader);

		bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1,
			GraphicsBuffer.IndirectDrawIndexedArgs.size);
		bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
		// Six indices per instance give two triangles for each segment.
		bufferWithArgsData[0].indexCountPerInstance = 6;
	}

	public void start()
	{
		perInstanceDataList.Clear();
	}

	public void end(RasterGraphContext context)
	{
		// An empty batch draws nothing and leaves the buffers untouched.
		if (perInstanceDataList.Count == 0) return;
		
		// The width is set only when it changes; the initial -1 forces it to be set on the first
		// draw.
		if (currentLineWidthInPx != lineWidthInPx)
		{
			material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
			currentLineWidthInPx = lineWidthInPx;
		}

		// Sized to the list's Capacity, not its Count, so it grows with the list; for example, 5
		// segments added after clearing an empty list give capacity 8.
		if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
		{
			perInstanceBuffer?.Dispose();
			
			perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity,
				Marshal.SizeOf(typeof(PerInstanceData)));
			perInstanceBufferCapacity = perInstanceDataList.Capacity;

			// Rebinding is needed because the new buffer replaces the one the material referenced.
			material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
		}
		perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);
		// One instance per segment that was stroked since start.
		bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
		bufferWithArgs.SetData(bufferWithArgsData);

		context.cmd.DrawProceduralIndirect(Matrix4x4.identity, material, 0, MeshTopology.Triangles,
			bufferWithArgs, 0);
	}

	public unsafe void strokeLineWorld(ConnectionPointHandle aHandle, ConnectionPointHandle bHandle,
		bool dimmed)
	{
		ConnectionPoint* a = aHandle.p;
		ConnectionPoint* b = bHandle.p;
		// Big pipes are always green; all other pipes take the view colour of the fluid at a's
		// current item type.
		Vector3 color = a->pipeType == PipeType.Big
			? new Vector3(0, 1, 0)
			: FluidPrototypes.instance[a->currentItemType].pipeViewColor;
		if (dimmed) color = PipeVisionSelection.dim(color);
		// Packed 0xRRGGBB00 so the shader can un-pack it; A is unused.
		var intColor = ((uint)(color.x * 255) << 24) | ((uint)(color.y * 255) << 16) | ((uint)(color.z * 255) << 8);
		// Carries a's handle value and player-index-and-generation alongside the colour.
		var extra = new Vec4u
		{
			x = (uint)aHandle.real.v,
			y = aHandle.real._playerIndexAndGeneration,
			z = intColor
		};
		
		perInstanceDataList.Add(new PerInstanceData()
		{
			posA = (Vector4)a->getPosition(PiperMain.p.game.world),
			posB = (Vector4)b->getPosition(PiperMain.p.game.world),
			extra = extra
		});
	}

	public void Dispose()
	{
		bufferWithArgs.Dispose();
		perInstanceBuffer?.Dispose();
		// Destroys the material created in the constructor.
		UnityEngine.Object.Destroy(material);
	}
	
	/// <summary>
	/// The GPU stride comes from Marshal.SizeOf of this struct, so its field order and sizes define
	/// the layout the shader reads.
	/// </summary>
	struct PerInstanceData
	{
		public Vector4 posA;
		public Vector4 posB;
		public Vec4u extra;
	}
}
