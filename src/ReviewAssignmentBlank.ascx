<control />
