/*
 * A tutorial actor that ends itself as soon as it starts, right after base.Start has run.
 */
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex
{
  namespace MainUI
  {
    public class TA_EndTutorial : UI_Tutorial_Actor
    {
      public TA_EndTutorial()
      {
      }

      public override void Start()
      {
        base.Start();

        EndActor();
      }
    }

  }//! MainUI
} //! GarriNex
