/*
 * Tab contents expose their data as key and value string pairs.
 */
using System;
using System.Collections.Generic;

namespace Scoreboard_Assistant {
	public interface IGetList {
		List<String[]> getList();
	}
}
