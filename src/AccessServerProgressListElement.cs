/*
 * A panel, hidden at first, with one progress row per sector, filled from the world's upgraded
 * access-server props. UpdateElement scans every prop slab on each call and passes each matching
 * server's level, next level-up tick, last effort and the current tick to that sector's row.
 * SetVisible toggles display and slides the panel in or out through the "offscreen" class, and
 * SetPreview fills the rows with sample values.
 */
using UnityEngine.UIElements;
using UnityEngine;
using System.Collections.Generic;

public class AccessServerProgressListElement : VisualElement
  {
      /// <summary>
      /// True only if the most recent UpdateElement found at least one upgraded access server.
      /// </summary>
      public bool HasDiscoveredAnySector
      {
          get
          {
              return _sectorLevels.Count > 0;
          }
      }

      private readonly Dictionary<SectorId, SectorRowElement> _rows = new Dictionary<SectorId, SectorRowElement>();
      private readonly Dictionary<SectorId, int> _sectorLevels = new Dictionary<SectorId, int>();

      public AccessServerProgressListElement()
      {
          AddToClassList("access-server-progress-list");
          // Starting offscreen with display None lets the first SetVisible(true) animate the panel
          // in.
          AddToClassList("offscreen");
          style.display = DisplayStyle.None;

          // One row per sector.
          for (int i = 0; i < Constants.sectorNames.Length; i++)
          {
              // Rows are keyed by casting each index to SectorId, so UpdateElement's _rows[sector]
              // lookup throws for a sector value outside 0 to sectorNames.Length - 1.
              SectorId sector = (SectorId)i;
              SectorRowElement row = new SectorRowElement(sector);
              Add(row);
              _rows[sector] = row;
          }
      }

      public void SetVisible(bool visible)
      {
          // Visibility is judged from the inline display style, which only this element's own code
          // sets.
          bool wasVisible = style.display == DisplayStyle.Flex;
          style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;

          // The slide-up is deferred until after the element has been laid out,
          // keeping the off-screen starting position.
          if (visible && !wasVisible)
          {
              schedule.Execute(() => RemoveFromClassList("offscreen"))
                  .StartingIn(50);
          }
          else if (!visible && wasVisible)
          {
              // Display is already None, so hiding is immediate; the class only restores the
              // starting position for the next slide-up.
              AddToClassList("offscreen");
          }
      }

      public void SetPreview()
      {
          SetVisible(true);

          int previewLevel = 1;
          foreach (SectorRowElement row in _rows.Values)
          {
              // previewLevel cycles 1 to 7, since (7 % 7) + 1 wraps back to 1; only rows at level
              // 1 are flagged, and the level-up tick is 5400 times the level, with current tick 0.
              row.UpdateRow(previewLevel, 5400ul * (ulong)previewLevel, 1, 0, previewLevel == 1);
              previewLevel = (previewLevel % 7) + 1;
          }
      }

      public void DebugToggleVisible()
      {
          bool isVisible = style.display == DisplayStyle.Flex;
          SetVisible(!isVisible);
      }

      public void ResetForRespawn()
      {
          SetVisible(false);
          
          foreach (SectorRowElement row in _rows.Values)
          {
              row.ResetForRespawn();
          }
      }

      public unsafe void UpdateElement(World world)
      {
          // Clearing first means a sector whose server is gone or not upgraded drops out of
          // HasDiscoveredAnySector, though its row keeps its last values.
          _sectorLevels.Clear();

          for (int i = 0; i < world.props.slabs.size; i++)
          {
              Prop* p = world.props.slabs.get(i);
              if (p->slabHeader.allocated && p->prototypeId == PropPrototypeId.AccessServer && p->getUpgraded(0))
              {
                  SectorId sector = p->data.accessServer.sector;
                  int accessLevel = world.getSectorAccessLevel(sector);
                  // For example, access level 3 against a returned door level of 2 flags the row;
                  // equal values do not.
                  bool needsAttention = accessLevel > world.getHighestOpenedDoorAccessLevel(sector);
                  _rows[sector].UpdateRow(accessLevel, p->data.accessServer.nextLevelUpTick, p->data.accessServer.lastEffort, world.data.currentTick, needsAttention);
                  // If two servers share a sector, the one in the later slab index overwrites the
                  // row and the level.
                  _sectorLevels[sector] = accessLevel;
              }
          }
      }

      public new class UxmlFactory : UxmlFactory<AccessServerProgressListElement, UxmlTraits>
      {
      }
  }
