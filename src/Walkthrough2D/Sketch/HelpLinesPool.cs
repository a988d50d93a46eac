/*
 * Keeps a list of Vectrosity lines and redraws them all in 3D against one camera. Every line gets
 * one colour and one width. refWidth is static, so SetProperties changes the width for every pool.
 */
namespace Walkthrough2D.Sketch {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Vectrosity;

	public class HelpLinesPool {
		public static float refWidth = 1f;	    

		private List<VectorLine> _lines;
		private Camera _cam;
		private Color _color = UITheme.help_lines.color;
		
		public HelpLinesPool(Camera cam){
			_lines = new List<VectorLine>();
			_cam = cam;
		}

		public void SetProperties( Color color, float width ) {
			_color = color;
			refWidth = width;
		}

		public void AddLine(VectorLine line){
			_lines.Add(line);
		}

		public void RemoveLine(VectorLine line){
			_lines.Remove(line);
		}

		public void RemoveLines(List<VectorLine> lines)
		{
			foreach (VectorLine x in lines)
			{
				RemoveLine(x);
			}
		}

		public void ClearLines(){
			_lines.Clear();
		}

		public void Redraw(){
			if (_lines.Count < 0) {
				return;
			}
			// Camera, width and colour are applied on every Redraw, so SetProperties takes effect
			// at the next call.
			VectorLine.SetCamera3D( _cam );
			foreach (var line in _lines) {
				line.SetWidth( refWidth );
				line.SetColor( _color );
				line.Draw3D();
			}
		}
	}
}
